/*
 * Pairs one IP address with one MAC address; both are set once in the constructor and exposed
 * read-only.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace CoreLib
{
    public class IpMacPair
    {
        private readonly IPAddress ip;
        private readonly PhysicalAddress macAddress;

        public IpMacPair(IPAddress ip, PhysicalAddress macAddress)
        {
            this.ip = ip;
            this.macAddress = macAddress;
        }

        public IPAddress IP => ip;

        public PhysicalAddress MacAddress => macAddress;
    }
}
