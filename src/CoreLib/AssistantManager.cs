using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Seldevel.PacketGenerator;


namespace CoreLib
{
    public static class AssistantManager
    {
        /// <summary>
        /// Fetches properties and addresses only when the caller did not supply them, so callers
        /// that already hold them avoid a second query.
        /// </summary>
        public static NetworkInterfaceData QuoteDirectory(this NetworkInterface networkInterface, IPInterfaceProperties properties = default(IPInterfaceProperties),
                                         UnicastIPAddressInformation[] addresses = default(UnicastIPAddressInformation[]),
                                         Dictionary<string, string> names = default(Dictionary<string, string>))
        {
            var ipProperties = properties ?? networkInterface.GetIPProperties();
            addresses = addresses ?? ipProperties.AllocateDirectory();
            return new NetworkInterfaceData(networkInterface, addresses, names);
        }

        /// <summary>
        /// Keeps only IPv4 and IPv6 unicast addresses, with IPv4 first; OrderByDescending is
        /// stable, so order within each family is kept.
        /// </summary>
        public static UnicastIPAddressInformation[] AllocateDirectory(this IPInterfaceProperties properties)
        {
            return properties.UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork ||
                                                          x.Address.AddressFamily == AddressFamily.InterNetworkV6).OrderByDescending(x => x.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
        }
    }
}
