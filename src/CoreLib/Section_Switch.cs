/*
 * Discovers devices on the local network in two ways. GroupTree lists every address in the IPv4
 * subnets of the usable interfaces and hands each one to a filter object on a background task. It
 * streams the successful results into a BufferBlock, and a final item with LndDone set marks the
 * end. DirectoryAttribute runs one LND request. It arms a 20-second timeout, starts the discovery
 * engine, and once the engine is ready turns on the requested protocols. It then batches scan
 * progress into LndDataMessages sent through the SentinelClient. Dispose cancels a token whose
 * callback tears the scan down.
 */
using MagHubClient;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MacAddressVendorLookup;
using Zeroconf;
using Utils;

namespace CoreLib
{
    /// <summary>
    /// Class for LND detection handling
    /// </summary>
    public static class GroupTree
    {
        /// <summary>
        /// Pairs an interface with only its IPv4 unicast addresses.
        /// </summary>
        internal class InterfaceInfo
        {
            /// <summary>
            /// The underlying <see cref="NetworkInterface"/>
            /// </summary>
            public NetworkInterface NetworkInterface { get; set; }

            /// <summary>
            /// An array of Unicast <see cref="System.Net.IPAddress"/>es assigned to our <see cref="NetworkInterface"/>
            /// </summary>
            public UnicastIPAddressInformation[] IPAddresses { get; set; }
        }

        /// <summary>
        /// Our primary entry point for the LND Detection and Host probe handling
        /// </summary>
        /// <returns>A <see cref="BufferBlock{T}"/> where callers will be able to get a continuous stream of 
        /// <see cref="ProcessContext"/> items</returns>
        public static BufferBlock<ProcessContext> QuoteDirectory(Func<LineConverter> updateLndDeviceFilter, CancellationToken ct = default)
        {
            // The interfaces are read now, but GetSubnetHosts is lazy, so the subnet addresses are
            // generated inside the background task while the loop walks them.
            var whitelist = GetSubnetHosts(GetActiveInterfaces().ToArray());

            var buffer = new BufferBlock<ProcessContext>();
            var tasks = new List<Task<bool>>();
            var mre = new ManualResetEventSlim();

            // Kick off 
            var state = Task.Run(async () =>
            {
                // The factory is called once per call, on the background task rather than the
                // caller's thread.
                var lnd = updateLndDeviceFilter();
                foreach (var iface in whitelist)
                {
                    // Cancellation only stops new hosts from being scheduled; hosts already
                    // started are still awaited, and the LndDone marker is still posted.
                    if (ct.IsCancellationRequested) break;
                    mre.Set();
                    // Only tasks that ran to completion post a result; faulted or cancelled hosts
                    // add nothing to the buffer.
                    tasks.Add(lnd.AllocateDirectory(iface).ContinueWith(t => t.Status == TaskStatus.RanToCompletion && buffer.Post(t.Result)));
                }
                await Task.WhenAll(tasks);
                // Posted after every scheduled host task finishes, so a consumer can stop reading
                // when it sees this item.
                buffer.Post(new ProcessContext(){LndDone = true});
            });

            return buffer;
        }

        /// <summary>
        /// Yields interfaces that are up, not loopback, and have both an IPv4 gateway and at least
        /// one IPv4 unicast address.
        /// </summary>
        private static IEnumerable<InterfaceInfo> GetActiveInterfaces()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            for (var i = 0; i < interfaces.Length; i++)
            {
                var iface = interfaces[i];
                // Ignore disconnected interfaces, IPv6, and the local loopback
                if (iface.OperationalStatus != OperationalStatus.Up)
                    continue;
                if (iface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                // OK, we assume we want this iface, check out the addresses
                var props = iface.GetIPProperties();

                // Get a list of all of our non-loopback, non-IPv6 addresses
                if (!props.GatewayAddresses.Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork))
                    continue;
                var ips = props.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
                if (ips.Length == 0) continue;
                yield return new InterfaceInfo()
                {
                    NetworkInterface = iface,
                    IPAddresses = ips
                };
            }
        }

        /// <summary>
        /// Yields pairs of (subnet address, local address), where Item2 is the interface address
        /// whose subnet produced Item1.
        /// </summary>
        private static IEnumerable<Tuple<IPAddress, IPAddress>> GetSubnetHosts(InterfaceInfo[] interfaces)
        {
            foreach (var iface in interfaces)
            {
                foreach (var host in iface.IPAddresses)
                {
                    // Get our base hostname
                    var root = host?.Address;
                    var ipBytes = root?.GetAddressBytes();
                    var maskBytes = host?.IPv4Mask?.GetAddressBytes();
                    // Addresses without an IPv4 mask are skipped.
                    if (ipBytes == null || maskBytes == null) continue;

                    // Determine how many hosts are in this network's block
                    var maskBits = new System.Collections.BitArray(maskBytes.Reverse().ToArray()).OfType<Boolean>()
                        .Reverse().ToArray();

                    var tmpBits = maskBits.ToArray();
                    var numBits = tmpBits.Length;
                    var networkHosts = numBits - tmpBits.TakeWhile(x => x).Count();

                    // Generate IP's in the IPv4 block, starting from our network ip, iterating upwards
                    var ipBlocks = Utils.AssemblyLoaderDirectoryTable.AllocateDirectory(root, networkHosts);

                    foreach (var ip in ipBlocks)
                    {
                        yield return Tuple.Create(ip, root);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles one LND request from first scan to timeout or disposal.
    /// </summary>
    internal class DirectoryAttribute : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly LndRequestMessage request;
        private readonly PageTree hostHandler;
        private readonly SentinelClient client;
        /// <summary>
        /// Reassigned by DisposeAddin, so there is only ever one live timeout.
        /// </summary>
        private IDisposable timeoutSubscription;

        /// <summary>
        /// Constructor
        /// </summary>
        public DirectoryAttribute(LndRequestMessage message, SentinelClient sentinelClient, PageTree handler)
        {
            request = message;
            client = sentinelClient;
            hostHandler = handler;
            
            // The timer is armed before discovery starts, so engine startup counts toward the 20
            // seconds.
            DisposeAddin();
            hostHandler.DeviceDiscoveryEngine.AllocateDirectory();
            // ContinueWith with no options runs whether the engine task succeeded, faulted or was
            // cancelled, so watching starts in every case.
            var continuation = hostHandler.DeviceDiscoveryEngine.QuoteDirectory.ContinueWith(OnDiscoveryEngineReady);
        }

        /// <summary>
        /// Raised when the 20-second timer fires without being re-armed.
        /// </summary>
        public event Action QuoteDirectory;

        private void StartWatching()
        {
            // Tell our host device handler what methods of network discovery we want to listen to
            hostHandler.ArpCacheActivator.IsEnabled = request.UseProtocolArp;
            hostHandler.SubnetScanActivator.IsEnabled = request.UseProtocolSubnetPing;
            hostHandler.SsdpActivator.IsEnabled = request.UseProtocolSsdp;
            hostHandler.MDnsActivator.IsEnabled = request.UseProtocolZeroconf;

            // Wire up our Observable, since we're doing a status watch right now
            var hostObserver = Observable.FromEvent<NodeLayout, EmulatorFactory>(
                    p => hostHandler.ScanProgressChanged += p,
                    p => hostHandler.ScanProgressChanged -= p)
                .Select(host => new LndDeviceData()
                {
                    IP = host.Item.IPString,
                    Hostname = host.Item.Hostname,
                    MacAddress = host.Item.MacAddressString,
                    MacVendorInfo = host.Item.MacVendor,
                    ResponseLatency = host.Item.PingLatency,
                    Descriptions = host.Item.Descriptions?.ToArray() ?? new string[0],
                    DiscoveryProtocols = host.Item.DiscoveryProtocols?.ToArray() ?? new string[0]
                })
                .Buffer(TimeSpan.FromMilliseconds(500))
                .Subscribe(devices =>
                {
                    // Buffer emits every 500 ms even when nothing arrived, so empty windows are
                    // not sent.
                    if (devices.Any())
                        SendDevices(devices.GroupBy(d => d.IP).Select(g => g.Last()).ToArray());
                });

            // Started after the subscription exists, so early progress events are not missed.
            hostHandler.StartScan();
            // If Dispose has already cancelled the token, Register runs this teardown immediately.
            var registration = cts.Token.Register(() =>
            {
                hostObserver.Dispose();
                hostHandler.Dispose();
                timeoutSubscription?.Dispose();
            });
        }

        private void SendDevices(LndDeviceData[] devices)
        {
            // Nothing is sent when there is no client.
            client?.PostOutboundMessage(new LndDataMessage()
            {
                SentinelID = client.SentinelID,
                LndDevices = devices,
                MagnetoUniqueID = request.MagnetoUniqueID,
                RequestGuid = request.RequestGuid
            });
        }

        public void DisposeAddin()
        {
            timeoutSubscription?.Dispose();
            // Each call pushes the timeout back to a full 20 seconds from now.
            timeoutSubscription = Observable.Timer(TimeSpan.FromSeconds(20)).Subscribe(OnTimeout);
        }

        public void Dispose()
        {
            // Only cancels; the actual teardown is the callback registered in StartWatching.
            cts.Cancel();
        }

        /// <summary>
        /// The engine's result is ignored.
        /// </summary>
        private void OnDiscoveryEngineReady(Task<AddressMatcher> t) => StartWatching();

        private void OnTimeout(long ticks) => QuoteDirectory?.Invoke();
    }
}
