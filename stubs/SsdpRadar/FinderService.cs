// Stands in for SsdpRadar (the maker's own library, not served by any registry): SSDP discovery that
// sends M-SEARCH requests over UDP, reads the Server and Location headers of the replies, and takes
// the friendly name from the device description the Location points at.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Xml.Linq;

namespace SsdpRadar
{
    public static class FinderService
    {
        /// <summary>
        /// Where M-SEARCH requests go; the SSDP multicast group by default. Tests point it at a
        /// responder on loopback.
        /// </summary>
        public static IPEndPoint SearchEndPoint { get; set; } = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

        /// <summary>
        /// Sends searchCount requests, searchInterval apart, and collects replies for the whole
        /// window; each responder (by Location, or by address without one) is posted once, and the
        /// block completes when the window ends or the token is cancelled.
        /// </summary>
        public static BufferBlock<SsdpDevice> StreamDevices(int searchCount, TimeSpan searchInterval, TimeSpan window, CancellationToken cancellationToken)
        {
            var block = new BufferBlock<SsdpDevice>();
            Task.Run(() => Search(block, searchCount, searchInterval, window, cancellationToken));
            return block;
        }

        private static async Task Search(BufferBlock<SsdpDevice> block, int searchCount, TimeSpan searchInterval, TimeSpan window, CancellationToken cancellationToken)
        {
            var pending = new List<Task>();
            try
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                {
                    cts.CancelAfter(window);
                    var target = SearchEndPoint;
                    var request = Encoding.ASCII.GetBytes(
                        "M-SEARCH * HTTP/1.1\r\nHOST: " + target + "\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: ssdp:all\r\n\r\n");
                    var sending = Task.Run(async () =>
                    {
                        for (var i = 0; i < searchCount && !cts.IsCancellationRequested; i++)
                        {
                            await udp.SendAsync(request, request.Length, target);
                            await Task.Delay(searchInterval, cts.Token);
                        }
                    });
                    var seen = new HashSet<string>();
                    while (!cts.IsCancellationRequested)
                    {
                        UdpReceiveResult reply;
                        try
                        {
                            reply = await udp.ReceiveAsync(cts.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        var headers = ReadHeaders(Encoding.ASCII.GetString(reply.Buffer));
                        headers.TryGetValue("LOCATION", out var location);
                        if (seen.Add(location ?? reply.RemoteEndPoint.Address.ToString()))
                        {
                            headers.TryGetValue("SERVER", out var server);
                            var device = new SsdpDevice(reply.RemoteEndPoint.Address, server, location);
                            pending.Add(FetchInfo(device).ContinueWith(t => block.Post(device)));
                        }
                    }
                    try
                    {
                        await sending;
                    }
                    catch (Exception)
                    {
                        // Cancelled at the end of the window, or a request could not be sent.
                    }
                }
                await Task.WhenAll(pending);
            }
            finally
            {
                block.Complete();
            }
        }

        private static Dictionary<string, string> ReadHeaders(string message)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            return headers;
        }

        /// <summary>
        /// Leaves Info null when there is no Location or the description cannot be read.
        /// </summary>
        private static async Task FetchInfo(SsdpDevice device)
        {
            if (device.Location == null)
            {
                return;
            }
            try
            {
                var xml = XDocument.Parse(await http.GetStringAsync(device.Location));
                var name = xml.Descendants().FirstOrDefault(e => e.Name.LocalName == "friendlyName");
                if (name != null)
                {
                    device.Info = new SsdpDeviceInfo(name.Value);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public class SsdpDevice
    {
        public IPAddress RemoteEndPoint { get; }
        public string Server { get; }
        public string Location { get; }
        public SsdpDeviceInfo Info { get; internal set; }

        public SsdpDevice(IPAddress remoteEndPoint, string server, string location)
        {
            RemoteEndPoint = remoteEndPoint;
            Server = server;
            Location = location;
        }
    }

    public class SsdpDeviceInfo
    {
        public string FriendlyName { get; }

        public SsdpDeviceInfo(string friendlyName)
        {
            FriendlyName = friendlyName;
        }
    }
}
