using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreLib;

namespace Seldevel.Model
{
    /// <summary>
    /// The host registry of one session. ID 0 is the empty host standing for a hop that did not
    /// answer, ID 1 the target; hosts found while tracing get the next free ID from 2 on.
    /// </summary>
    public class Hosts
    {
        readonly Dictionary<int, SymbolEditor> hosts = new Dictionary<int, SymbolEditor>();

        public Hosts()
        {
            EmptyHost = new SymbolEditor(0, BasicHost.UnknownHostName, IPAddress.None, string.Empty);
            hosts[0] = EmptyHost;
        }

        public SymbolEditor EmptyHost { get; }

        public SymbolEditor TargetHost { get; private set; }

        /// <summary>
        /// Raised with the host whose name a reverse lookup found.
        /// </summary>
        public event System.Action<SymbolEditor> HostNameResolved;

        /// <summary>
        /// Raised with each host a trace found that was not known before.
        /// </summary>
        public event System.Action<SymbolEditor> HostAdded;

        public int Count
        {
            get { lock (hosts) return hosts.Count; }
        }

        public void SetTargetHost(SymbolEditor host)
        {
            lock (hosts)
            {
                if (host.HostID < 0)
                    host.HostID = 1;
                hosts[host.HostID] = host;
                TargetHost = host;
            }
        }

        public void AddHostWithKnownID(SymbolEditor host)
        {
            lock (hosts) hosts[host.HostID] = host;
        }

        public SymbolEditor GetHostByHostID(int hostID)
        {
            lock (hosts) return hosts.TryGetValue(hostID, out SymbolEditor host) ? host : null;
        }

        public SymbolEditor[] GetHosts()
        {
            lock (hosts) return hosts.Values.ToArray();
        }

        public SymbolEditor FindHostByIP(IPAddress ipAddress)
        {
            lock (hosts) return hosts.Values.Where(h => h.HostID > 0).OrderBy(h => h.HostID).FirstOrDefault(h => h.PublishAssembly(ipAddress));
        }

        /// <summary>
        /// Returns the first candidate with the address, else a known host with it, else a new host
        /// with the next free ID; a new host without a name gets it from a reverse lookup in the
        /// background.
        /// </summary>
        public SymbolEditor GetOrAddHost(BuilderToken dnsResolver, string hostName, IPAddress ipAddress, string aliasName, IEnumerable<SymbolEditor> possibleHosts)
        {
            SymbolEditor host = possibleHosts?.FirstOrDefault(h => h.PublishAssembly(ipAddress)) ?? FindHostByIP(ipAddress);
            if (host != null)
                return host;
            lock (hosts)
            {
                host = new SymbolEditor(System.Math.Max(2, hosts.Keys.Max() + 1), hostName, ipAddress, aliasName);
                hosts[host.HostID] = host;
            }
            HostAdded?.Invoke(host);
            if (string.IsNullOrEmpty(hostName) && dnsResolver != null)
                Task.Run(() => ResolveHostName(dnsResolver, host));
            return host;
        }

        public void ResolveHostName(BuilderToken dnsResolver, SymbolEditor host)
        {
            string name = dnsResolver.QuoteDirectory(host.IPAddress, false)?.FirstOrDefault();
            if (!string.IsNullOrEmpty(name) && name != host.HostName)
            {
                host.HostName = name;
                host.UpdateNumber++;
                HostNameResolved?.Invoke(host);
            }
        }
    }
}
