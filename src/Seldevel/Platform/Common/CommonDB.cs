using System.Net;

namespace Seldevel.Platform.Common
{
    public static class CommonDB
    {
        /// <summary>
        /// Null-safe address equality; an IPv4 address mapped into IPv6 equals the plain IPv4 one.
        /// </summary>
        public static bool IPAddressEquals(IPAddress currentFilter, IPAddress logMap)
        {
            if (currentFilter == null || logMap == null)
                return currentFilter == logMap;
            if (currentFilter.IsIPv4MappedToIPv6) currentFilter = currentFilter.MapToIPv4();
            if (logMap.IsIPv4MappedToIPv6) logMap = logMap.MapToIPv4();
            return currentFilter.Equals(logMap);
        }
    }
}
