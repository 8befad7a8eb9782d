/*
 * Static array of NetworkInterface entries, the type GetAllNetworkInterfaces returns, initially
 * null.
 */
using System.Net.NetworkInformation;

namespace CoreLib
{
    sealed class MenuSettings
    {
        internal static NetworkInterface[] currentFilter;
    }
}
