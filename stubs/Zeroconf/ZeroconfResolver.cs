// Stands in for the Zeroconf library (not served in a form this project can use): mDNS browsing and
// resolving handed on to Makaretu.Dns.Multicast, which sends the queries and reads the answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
    }

    public static class ZeroconfResolver
    {
        private class ZeroconfHost : IZeroconfHost
        {
            public string DisplayName { get; set; }
            public string IPAddress { get; set; }
        }

        /// <summary>
        /// Asks for every advertised service type; the lookup maps each type to the addresses of
        /// the hosts that named it.
        /// </summary>
        public static async Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime = default, int retries = 2, int retryDelayMilliseconds = 2000, CancellationToken cancellationToken = default)
        {
            var found = new List<Tuple<string, string>>();
            await Scan(
                mdns => mdns.SendQuery(ServiceDiscovery.ServiceName, DnsClass.IN, DnsType.PTR),
                (sender, e) =>
                {
                    foreach (var ptr in e.Message.Answers.OfType<PTRRecord>().Where(r => r.Name == ServiceDiscovery.ServiceName))
                    {
                        lock (found)
                        {
                            found.Add(Tuple.Create(ptr.DomainName.ToString(), e.RemoteEndPoint.Address.ToString()));
                        }
                    }
                },
                () => found.Count > 0, scanTime, retries, retryDelayMilliseconds, cancellationToken);
            lock (found)
            {
                return found.ToLookup(f => f.Item1, f => f.Item2);
            }
        }

        /// <summary>
        /// Asks for the instances of each service type and gives one host per answering address,
        /// named by the first instance it announced; the address is the answer's A record, or the
        /// sender's address without one. The callback gets each host when it is first seen.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime = default, int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, CancellationToken cancellationToken = default)
        {
            var services = protocols.Select(p => new DomainName(p)).ToList();
            var hosts = new Dictionary<string, ZeroconfHost>();
            await Scan(
                mdns => services.ForEach(s => mdns.SendQuery(s, DnsClass.IN, DnsType.PTR)),
                (sender, e) =>
                {
                    var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
                    var address = records.OfType<AddressRecord>().Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                        ?? e.RemoteEndPoint.Address;
                    foreach (var ptr in e.Message.Answers.OfType<PTRRecord>().Where(r => services.Contains(r.Name)))
                    {
                        ZeroconfHost host;
                        lock (hosts)
                        {
                            if (hosts.ContainsKey(address.ToString()))
                            {
                                continue;
                            }
                            host = new ZeroconfHost { DisplayName = ptr.DomainName.Labels[0], IPAddress = address.ToString() };
                            hosts.Add(host.IPAddress, host);
                        }
                        callback?.Invoke(host);
                    }
                },
                () => hosts.Count > 0, scanTime, retries, retryDelayMilliseconds, cancellationToken);
            lock (hosts)
            {
                return hosts.Values.ToList<IZeroconfHost>();
            }
        }

        /// <summary>
        /// Sends the query and listens for scanTime; while nothing was found it tries again, up to
        /// retries more times, retryDelayMilliseconds apart.
        /// </summary>
        private static async Task Scan(Action<MulticastService> query, EventHandler<MessageEventArgs> onAnswer, Func<bool> found, TimeSpan scanTime, int retries, int retryDelayMilliseconds, CancellationToken cancellationToken)
        {
            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += onAnswer;
                mdns.Start();
                for (var attempt = 0; ; attempt++)
                {
                    query(mdns);
                    await Task.Delay(scanTime, cancellationToken);
                    if (found() || attempt >= retries)
                    {
                        break;
                    }
                    await Task.Delay(retryDelayMilliseconds, cancellationToken);
                }
            }
        }
    }
}
