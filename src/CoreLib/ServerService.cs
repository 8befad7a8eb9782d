/*
 * Keeps one Seldevel IHost in an internal static field, null until assigned.
 */
using System.Collections.Concurrent;
using MagHubClient;
using Seldevel.Controller;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    sealed class ServerService
    {
        internal static Seldevel.Model.IHost currentFilter;
    }
}
