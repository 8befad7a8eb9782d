/*
 * Holds one PacketInformation in a static field; FileQueue keeps an array of the same type.
 */
using MagHubClient;
using System.Collections.Concurrent;
using Seldevel.Controller;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    sealed class MenuService
    {
        internal static PacketInformation currentFilter;
    }
}
