/*
 * Keeps one PacketGenInfo in an internal static field, at its default value until assigned.
 */
using MagHubClient;

namespace CoreLib
{
    sealed class MenuItemOptions
    {
        internal static Seldevel.PacketGenerator.PacketGenInfo currentFilter;
    }
}
