/*
 * Static array of UnicastIPAddressInformation entries, null until assigned.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CoreLib
{
    sealed class ReferenceSite
    {
        internal static UnicastIPAddressInformation[] currentFilter;
    }
}
