using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using Seldevel.Controller;
using Utils;
using Seldevel.NetworkDiscovery;

namespace CoreLib
{
    /// <summary>
    /// A network discovery controller class which is used to discover hosts on the basis of various protocols
    /// </summary>
    public partial class PageTree : IDisposable
    {
        /// <summary>
        /// An array of protocol activators
        /// </summary>
        public readonly VectorEditor[] ProtocolActivators;

        /// <summary>
        /// A subnet scan protocol activator
        /// </summary>
        public readonly VectorEditor SubnetScanActivator = new VectorEditor(StringConstants.PROTO_SUBNET_SCAN_NAME, StringConstants.PROTO_SUBNET_SCAN_DESC);

        /// <summary>
        /// A multicast-DNS protocol activator
        /// </summary>
        public readonly VectorEditor MDnsActivator = new VectorEditor(StringConstants.PROTO_MDNS_NAME, StringConstants.PROTO_MDNS_DESC);

        /// <summary>
        /// An SSDP protocol activator
        /// </summary>
        public readonly VectorEditor SsdpActivator = new VectorEditor(StringConstants.PROTO_SSDP_NAME, StringConstants.PROTO_SSDP_DESC);

        /// <summary>
        /// An ARP cache protocol activator
        /// </summary>
        public readonly VectorEditor ArpCacheActivator = new VectorEditor(StringConstants.PROTO_ARP_NAME, StringConstants.PROTO_ARP_DESC);

        /// <summary>
        /// The error callback
        /// </summary>
        private Action<Exception> errorCallback;

        /// <summary>
        /// The scan activated event callback
        /// </summary>
        private Action<VectorEditor> scanActivatedCallback;

        /// <summary>
        /// The scan state changed callback
        /// </summary>
        private Action scanStateChangedCallback;

        /// <summary>
        /// The scan progress changed callback
        /// </summary>
        private NodeLayout scanProgressChangedCallback;

        /// <summary>
        /// A value indicating whether the scan is running
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// The scan controller
        /// </summary>
        private ControlEditor scanController;

        /// <summary>
        /// The cancellation token source
        /// </summary>
        private CancellationTokenSource scanCancellationTokenSource;

        /// <summary>
        /// Indicates whether the scan is running
        /// </summary>
        public bool IsRunning
        {
            get => this.isRunning;
            private set => this.isRunning = value;
        }

        /// <summary>
        /// A network device discovery protocol engine
        /// </summary>
        public ProjectAttribute DeviceDiscoveryEngine
        {
            get => this.deviceDiscoveryEngine;
            private set => this.deviceDiscoveryEngine = value;
        }


        /// <summary>
        /// A network device discovery protocol engine
        /// </summary>
        private ProjectAttribute deviceDiscoveryEngine;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageTree"/> class.
        /// </summary>
        /// <param name="icmpSenderCreator">An ICMP sender creator</param>
        /// <param name="arpScannerCreator">An ARP scanner creator</param>
        /// <param name="hostnameResolverCreator">A hostname resolver creator</param>
        public PageTree(
            Func<LineConverter> icmpSenderCreator,
            Func<ToolbarContext> arpScannerCreator,
            Func<TextFileResolver> hostnameResolverCreator)
        {
            this.DeviceDiscoveryEngine = new ProjectAttribute(icmpSenderCreator, arpScannerCreator, hostnameResolverCreator);
            // The order of this array is the order in which activators are subscribed below.
            this.ProtocolActivators = new [] 
            {
                this.SubnetScanActivator,
                this.MDnsActivator,
                this.SsdpActivator,
                this.ArpCacheActivator,
            };
            // Each activator gets SubscribeToActivator, so a change in any of them reaches
            // ScanActivated listeners.
            DeploymentEventArgsDirectoryTable.AllocateDirectory<VectorEditor>(this.ProtocolActivators, this.SubscribeToActivator);
        }

        /// <summary>
        /// An event handler which is invoked when an error occurs
        /// </summary>
        public event Action<Exception> Error
        {
            add => this.errorCallback += value;
            remove => this.errorCallback -= value;
        }

        /// <summary>
        /// An event handler which is invoked when there is a change in activation state of the protocol
        /// </summary>
        public event Action<VectorEditor> ScanActivated
        {
            add => this.scanActivatedCallback += value;
            remove => this.scanActivatedCallback -= value;
        }

        /// <summary>
        /// An event handler which is invoked when the scan starts or stops
        /// </summary>
        public event Action ScanStateChanged
        {
            add => this.scanStateChangedCallback += value;
            remove => this.scanStateChangedCallback -= value;
        }

        /// <summary>
        /// An event handler which is invoked when the scan progress changes
        /// </summary>
        public event NodeLayout ScanProgressChanged
        {
            add => this.scanProgressChangedCallback += value;
            remove => this.scanProgressChangedCallback -= value;
        }

        /// <summary>
        /// Invokes the protocol activator event handler
        /// </summary>
        /// <param name="protocolActivator">The protocol activator invoking the event</param>
        private void OnProtocolActivatorIsEnabledChanged(VectorEditor protocolActivator)
        {
            this.scanActivatedCallback?.Invoke(protocolActivator);
        }

        /// <summary>
        /// Invokes the scan progress method.
        /// </summary>
        /// <param name="protocolIndexInfo">Protocol index info</param>
        private void OnScanProgress(EmulatorFactory protocolIndexInfo)
        {
            this.scanProgressChangedCallback?.Invoke(protocolIndexInfo);
        }

        /// <summary>
        /// Free the resources occupied by the controller
        /// </summary>
        public void Dispose()
        {
            // Disposing only stops a running scan; with no scan running it does nothing.
            this.StopScan();
        }

        /// <summary>
        /// Determines whether scan is possible
        /// </summary>
        /// <returns>A value indicating whether scan when possible</returns>
        private bool CanStartScan()
        {
            if (this.IsRunning)
                return false;
            // With every protocol switched off there is nothing to scan, so an error is raised
            // instead of starting an empty scan. Returning false while already running raises no
            // error.
            if (this.ProtocolActivators.All(x => !x.IsEnabled))
            {
                this.errorCallback?.Invoke(new Exception(SymbolList.ERROR_NO_PROTOCOL));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts device discovery on a remote device discovery plugin and collects the devices it reports.
        /// </summary>
        /// <param name="deviceDiscoveryClient">A subscriber interface an instance of a remote device discovery plugin running on the device.</param>
        /// <param name="sentinelId">Remote device discovery plugin ID</param>
        /// <returns>An asynchronous task</returns>
        public async Task StartRemoteScan(IPingServer deviceDiscoveryClient, long sentinelId)
        {
            if (!this.CanStartScan())
                return;
            // The running flag, token source and controller must exist before the remote agent is
            // asked to start, because the catch below relies on StopScan finding them.
            this.IsRunning = true;
            this.scanCancellationTokenSource = new CancellationTokenSource();
            var cancellationTokenSource = this.scanCancellationTokenSource;
            this.scanController = new ControlEditor();
            this.scanController.QuoteDirectory += this.OnScanProgress;
            this.scanStateChangedCallback?.Invoke();
            var sentinelIDDisposable = Observable.FromEvent<DriveQueue, ISentinelLndDeviceDataArgs>(
                    handler => deviceDiscoveryClient.SentinelLndDeviceDataReceived += handler,
                    handler => deviceDiscoveryClient.SentinelLndDeviceDataReceived -= handler)
                .Where(args => args.SentinelID == sentinelId).Subscribe(
                args =>
                {
                    // IPAddress.Parse throws on a malformed IP, and Convert.ToByte throws on a MAC
                    // segment that is not hex.
                    var ipAddress = IPAddress.Parse(args.IP);
                    // An empty or missing MAC becomes PhysicalAddress.None. A MAC such as
                    // "AA:BB:CC:00:11:22" splits on ':' into six bytes.
                    var macAddress = !String.IsNullOrEmpty(args.MacAddress)
                        ? new PhysicalAddress(args.MacAddress.Split(new [] { ':' }).Select(x => Convert.ToByte(x, 16)).ToArray())
                        : PhysicalAddress.None;
                    // The null-conditional drops reports that arrive after StopScan has cleared
                    // the controller. The first delegate builds a new device, and the second
                    // overwrites an existing one for the same IP.
                    this.scanController?.AllocateDirectory(ipAddress, 
                        () => new DeviceInfo(ipAddress)
                        {
                            Descriptions = args.Descriptions,
                            Hostname = args.Hostname,
                            DiscoveryProtocols = args.DiscoveryProtocols,
                            MacVendor = args.MacVendorInfo,
                            MacAddress = macAddress,
                            PingLatency = args.ResponseLatency,
                        },
                        device => 
                        {
                            device.Descriptions = args.Descriptions;
                            device.Hostname = args.Hostname;
                            device.DiscoveryProtocols = args.DiscoveryProtocols;
                            device.MacVendor = args.MacVendorInfo;
                            device.MacAddress = macAddress;
                            device.PingLatency = args.ResponseLatency;
                            return true;
                        }, 
                        sentinelId);
                });
            // A fresh identifier for each run ties the later stop request to this particular
            // start.
            var controlIdentifier = Guid.NewGuid().ToString();
            try
            {
                await deviceDiscoveryClient.StartLndOnSentinel(sentinelId, controlIdentifier, this.ArpCacheActivator.IsEnabled, this.SsdpActivator.IsEnabled, this.SubnetScanActivator.IsEnabled, this.MDnsActivator.IsEnabled);
            }
            catch
            {
                // If the agent fails to start, the report subscription and the local running state
                // are undone before the exception is rethrown to the caller.
                sentinelIDDisposable?.Dispose();
                this.StopScan();
                throw;
            }
            // The ping every 5 seconds runs only after a successful start and is torn down by
            // cancellation below.
            this.remoteScanPing = () => deviceDiscoveryClient.StartLndOnSentinel(sentinelId, controlIdentifier, this.ArpCacheActivator.IsEnabled, this.SsdpActivator.IsEnabled, this.SubnetScanActivator.IsEnabled, this.MDnsActivator.IsEnabled);
            var periodicPingDisposable = Observable.Interval(TimeSpan.FromSeconds(5)).Select(x => this.PeriodicPing()).Subscribe();
            // The cleanup registered here runs when StopScan cancels the token. Any failure in it
            // goes to the Error event, because the caller is no longer waiting.
            cancellationTokenSource.Token.Register(async () =>
            {
                try
                {
                    sentinelIDDisposable?.Dispose();
                    periodicPingDisposable?.Dispose();
                    await deviceDiscoveryClient.StopLndOnSentinel(sentinelId, controlIdentifier);
                }
                catch (Exception exception)
                {
                    this.errorCallback?.Invoke(exception);
                }
            });
        }

        /// <summary>
        /// Starts a local scan via all enabled protocols
        /// </summary>
        public void StartScan()
        {
            if (!this.CanStartScan())
                return;
            this.IsRunning = true;
            // A new token source and controller are made for each scan, so a stopped scan's
            // cancellation never reaches the next one.
            this.scanCancellationTokenSource = new CancellationTokenSource();
            this.scanController = new ControlEditor();
            this.scanController.QuoteDirectory += this.OnScanProgress;
            this.StartProtocolScans(this.scanController, this.scanCancellationTokenSource.Token);
            // The state-changed event fires only after the protocol scans have been started.
            this.scanStateChangedCallback?.Invoke();
        }

        /// <summary>
        /// Interupts scan if any scan is running
        /// </summary>
        public void StopScan()
        {
            if (this.IsRunning)
            {
                this.IsRunning = false;
                try
                {
                    // Exceptions from Cancel, including those thrown by registered callbacks, are
                    // swallowed so the stop sequence always completes.
                    this.scanCancellationTokenSource.Cancel();
                }
                catch
                {
                }
                this.scanCancellationTokenSource = null;
                // Unsubscribing before the controller is released stops late progress from the
                // finished scan reaching listeners.
                this.scanController.QuoteDirectory -= this.OnScanProgress;
                this.scanController.PublishAssembly();
                this.scanController = null;
                this.scanStateChangedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Gets a collection of protocol info about all completed scan protocols 
        /// </summary>
        /// <returns>A collection of protocol info for completed scan protocols</returns>
        public IEnumerable<string> GetProgressLog()
        {
            // Returns null when no scan is running.
            return this.scanController?.DisposeAddin();
        }

        /// <summary>
        /// Handles exceptions arising from scan subscription.
        /// </summary>
        /// <param name="exception">The exception thrown during the scanning process</param>
        /// <remarks>
        /// Only unhandled exceptions are propagated.
        /// </remarks>
        private void OnScanError(Exception exception)
        {
            switch (exception)
            {
                // These exception types come from a scan being cancelled or its sockets being
                // closed, so they are not reported as errors.
                case OperationCanceledException _:
                case ObjectDisposedException _:
                case SocketException _:
                    return;
            }
            this.errorCallback?.Invoke(exception);
        }

        /// <summary>
        /// Starts the scans of all enabled protocols.
        /// </summary>
        /// <param name="scanController">Scan controller</param>
        /// <param name="cancellationToken">Allows for cancellation of scan activities</param>
        private void StartProtocolScans(ControlEditor scanController, CancellationToken cancellationToken)
        {
            // This scan is started regardless of which activators are enabled; only the four below
            // depend on their activator.
            var ping1 = CommandStackDirectoryTable.PublishAssembly(this.DeviceDiscoveryEngine.ViewOutline(scanController, cancellationToken), this.OnScanError);
            if (this.SubnetScanActivator.IsEnabled) {
                var ping2 = CommandStackDirectoryTable.PublishAssembly(this.DeviceDiscoveryEngine.RebuildConfig(scanController, cancellationToken), this.OnScanError);
            }
            if (this.MDnsActivator.IsEnabled)
            {
                var ping3 = CommandStackDirectoryTable.PublishAssembly(this.DeviceDiscoveryEngine.TestDeployment(scanController, cancellationToken), this.OnScanError);
            }
            if (this.SsdpActivator.IsEnabled)
            {
                var ping4 = CommandStackDirectoryTable.PublishAssembly(this.DeviceDiscoveryEngine.BuildCondition(scanController, cancellationToken), this.OnScanError);
            }
            if (this.ArpCacheActivator.IsEnabled)
            {
                var ping5 = CommandStackDirectoryTable.PublishAssembly(this.DeviceDiscoveryEngine.DisposeAddin(scanController, cancellationToken), this.OnScanError);
            }
        }

        /// <summary>
        /// Subscribes to the enabled state changes of the activator.
        /// </summary>
        /// <param name="activator">The activator</param>
        private void SubscribeToActivator(VectorEditor activator)
        {
            activator.IsEnabledChanged += this.OnProtocolActivatorIsEnabledChanged;
        }
    }
}
