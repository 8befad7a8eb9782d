/*
 * Wraps a network adapter with its unicast addresses and works out, up front, a display name, the
 * first IPv4 and IPv6 address, and whether each address family is present. One shared instance
 * with a null ID and a localized display name stands for automatic adapter selection. The private
 * constructor keeps any other code from building another instance of that kind.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CoreLib;

namespace Seldevel.PacketGenerator
{
    public class NetworkInterfaceData : StoreList
    {
        /// <summary>
        /// Within this class it is used only for AutomaticNetworkInterface. The null ID marks it
        /// apart from real adapters, which take their ID from the adapter.
        /// </summary>
        NetworkInterfaceData()
        {
            DisplayName = LocalizationResources.Resources.AutomaticNetworkInterface;
            ID = null;
        }

        public static readonly NetworkInterfaceData AutomaticNetworkInterface = new NetworkInterfaceData();

        /// <summary>
        /// An adapter with its unicast addresses; its display name comes from names when that
        /// holds the adapter's ID, else from the adapter itself.
        /// </summary>
        public NetworkInterfaceData(NetworkInterface networkInterface, UnicastIPAddressInformation[] addresses, System.Collections.Generic.Dictionary<string, string> names)
        {
            NetworkInterface = networkInterface;
            IPAddresses = addresses;
            ID = networkInterface.Id;
            string name = null;
            // A name found in the dictionary wins over the adapter's own Name. A null dictionary
            // or a missing ID falls back to Name.
            DisplayName = names != null && names.TryGetValue(ID, out name) ? name : networkInterface.Name;
            // FirstOrDefault keeps array order, so the earliest IPv4 entry wins. If there is none,
            // ?. yields null and SupportsIPv4 below becomes false. The IPv6 line works the same
            // way.
            FirstIPv4Address = System.Linq.Enumerable.FirstOrDefault(addresses, a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address;
            FirstIPv6Address = System.Linq.Enumerable.FirstOrDefault(addresses, a => a.Address.AddressFamily == AddressFamily.InterNetworkV6)?.Address;
            SupportsIPv4 = FirstIPv4Address != null;
            SupportsIPv6 = FirstIPv6Address != null;
        }

        public NetworkInterface NetworkInterface { get; }
        public UnicastIPAddressInformation[] IPAddresses { get; }
        public bool SupportsIPv6 { get; }
        public bool SupportsIPv4 { get; }
        public IPAddress FirstIPv4Address { get; }
        public IPAddress FirstIPv6Address { get; }
        public string ID { get; }

        public string DisplayName { get; }
    }
}
