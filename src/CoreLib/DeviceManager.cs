using System.Net.NetworkInformation;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that gives the length of an address array.
    /// </summary>
    internal sealed class DeviceManager
    {
        internal static nuint QuoteDirectory(UnicastIPAddressInformation[] currentFilter)
        {
            // Array length as nuint; an empty array gives zero.
            return (nuint)currentFilter.Length;
        }
    }
}
