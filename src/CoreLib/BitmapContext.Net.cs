/*
 * Wraps DNS lookups: forward resolution filtered to one address family, and reverse resolution
 * that returns zero or one host name. A shared instance is exposed as currentFilter.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CoreLib
{
    public class BitmapContext : BuilderToken
    {
        public static readonly BitmapContext currentFilter = new BitmapContext();

        public BitmapContext()
        {
        }

        public IPAddress[] AllocateDirectory(string hostName, AddressFamily addressFamily)
        {
            // An address is kept only if its family matches. An empty array means the host
            // resolved but had no address of that family; resolution errors are not caught here.
            return Dns.GetHostAddresses(hostName).Where((IPAddress address) => address.AddressFamily == addressFamily).ToArray();
        }

        public string[] QuoteDirectory(IPAddress address, bool throwOnError)
        {
            try
            {
                return new[] { Dns.GetHostEntry(address).HostName };
            }
            catch when (!throwOnError)
            {
                // With throwOnError false, any exception from the reverse lookup yields an empty
                // array, so a caller using FirstOrDefault gets null.
                return new string[0];
            }
        }
    }
}
