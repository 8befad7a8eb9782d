using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CoreLib;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// One instance stands for the automatic adapter choice; its ID is null and its name comes from
    /// localized resources.
    /// </summary>
    public class NetworkInterfaceData : StoreList
    {
        NetworkInterfaceData()
        {
            DisplayName = LocalizationResources.Resources.AutomaticNetworkInterface;
            ID = null;
        }

        /// <summary>
        /// The constructor is private, so this shared instance is the only one built here; compare
        /// against it by reference.
        /// </summary>
        public static readonly NetworkInterfaceData AutomaticNetworkInterface = new NetworkInterfaceData();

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
