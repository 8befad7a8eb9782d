using System.Net;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// A host of a session: one address with its ID, host name and alias.
    /// </summary>
    public class SymbolEditor : BasicHost
    {
        public SymbolEditor(string hostName, IPAddress ipAddress, string aliasName)
        {
            HostName = hostName;
            IPAddress = ipAddress;
            AliasName = aliasName;
        }

        public SymbolEditor(int hostID, string hostName, IPAddress ipAddress, string aliasName)
            : this(hostName, ipAddress, aliasName)
        {
            HostID = hostID;
        }

        /// <summary>
        /// Raised on every change of the host so that persistence saves it again.
        /// </summary>
        public long UpdateNumber { get; set; }

        /// <summary>
        /// True when the host has the given address.
        /// </summary>
        public bool PublishAssembly(IPAddress ipAddress)
        {
            return IPAddress != null && IPAddress.Equals(ipAddress);
        }

        /// <summary>
        /// True when both hosts have the same address.
        /// </summary>
        public bool PublishAssembly(SymbolEditor host)
        {
            return host != null && PublishAssembly(host.IPAddress);
        }
    }
}
