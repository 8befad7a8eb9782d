using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace CoreLib
{
    /// <summary>
    /// The ICMP sender the ping sweep is handed (PageTree's icmpSenderCreator): one echo request per
    /// call through the system's ping, timed with a Stopwatch for sub-millisecond latencies.
    /// </summary>
    public class PingLineConverter : LineConverter
    {
        /// <summary>
        /// target, source (not settable through Ping), ttl, unused, timeout in ms, payload. A probe
        /// without a reply gives a ProcessContext with no ReplyAddress.
        /// </summary>
        public async Task<ProcessContext> QuoteDirectory(IPAddress currentFilter, IPAddress logMap, byte idToken, byte lastTimer, int namesHeader, byte[] variableHandle, CancellationToken previousWindow)
        {
            using (var ping = new Ping())
            {
                var watch = Stopwatch.StartNew();
                PingReply reply;
                try
                {
                    reply = await ping.SendPingAsync(currentFilter, TimeSpan.FromMilliseconds(namesHeader), variableHandle, new PingOptions(idToken, true), previousWindow);
                }
                catch (PingException)
                {
                    // The system refused to send (e.g. an address it cannot route): no reply.
                    return new ProcessContext();
                }
                watch.Stop();
                return new ProcessContext
                {
                    ReplyAddress = reply.Status == IPStatus.Success ? reply.Address : null,
                    Latency = watch.Elapsed,
                };
            }
        }

        public void Dispose()
        {
        }
    }

    public static class LineConverterExtensions
    {
        /// <summary>
        /// Probes one sweep candidate: Item1 the address to ping, Item2 this machine's own address
        /// in that subnet.
        /// </summary>
        public static Task<ProcessContext> AllocateDirectory(this LineConverter sender, Tuple<IPAddress, IPAddress> candidate)
        {
            return sender.QuoteDirectory(candidate.Item1, candidate.Item2, 64, 0, 1000, new byte[32], CancellationToken.None);
        }
    }
}
