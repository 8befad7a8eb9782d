using System;
using System.Net;
using System.Numerics;

namespace Utils
{
    /// <summary>
    /// Address helpers. An address is unknown when it is missing or the "any" address (0.0.0.0 or
    /// ::), which is how a hop that never answered or a name not yet resolved is held.
    /// </summary>
    public static class SolutionSerializerDirectoryTable
    {
        /// <summary>True when the address is unknown.</summary>
        public static bool QuoteDirectory(IPAddress currentFilter)
        {
            return currentFilter == null || currentFilter.Equals(IPAddress.Any) || currentFilter.Equals(IPAddress.IPv6Any);
        }

        /// <summary>True when the address is known (the opposite of QuoteDirectory).</summary>
        public static bool AllocateDirectory(IPAddress currentFilter)
        {
            return !QuoteDirectory(currentFilter);
        }

        /// <summary>A sort key that orders addresses numerically; IPv4 before IPv6, null first.</summary>
        public static IComparable PublishAssembly(IPAddress currentFilter)
        {
            if (currentFilter == null) return BigInteger.MinusOne;
            var value = new BigInteger(currentFilter.GetAddressBytes(), true, true);
            return currentFilter.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? value : value + (BigInteger.One << 32);
        }

        /// <summary>The address as text for display; an unknown address gives an empty string.</summary>
        public static string BuildCondition(IPAddress currentFilter)
        {
            return QuoteDirectory(currentFilter) ? string.Empty : currentFilter.ToString();
        }
    }
}
