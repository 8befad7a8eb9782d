/*
 * Holds one PhysicalAddress, a hardware address, in a static field, null until assigned.
 */
using System.Net.Sockets;

namespace CoreLib
{
    sealed class ServerSet
    {
        internal static System.Net.NetworkInformation.PhysicalAddress currentFilter;
    }
}
