/*
 * Runs several repeating network discovery loops (ARP table, reverse hostname lookup, SSDP, mDNS
 * and a ping scan) that report hosts into a shared ControlEditor through its AllocateDirectory
 * method. Each call passes a factory that builds a new DeviceInfo where it has one, plus an
 * updater that edits an existing entry and returns whether it changed anything. The loops share
 * one shape: a TaskCompletionSource cancelled by the token is raced against OutputAvailableAsync,
 * so a loop can stop while it waits for input. Except for the hostname loop, each loop pauses one
 * second after a pass and then starts a new one. The MAC vendor table is loaded once into static
 * state shared by all instances, and until it loads the ARP loop reports empty vendors.
 */
using MacAddressVendorLookup;
using Newtonsoft.Json;
using SsdpRadar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Utils;
using Seldevel.NetworkDiscovery;
using Zeroconf;

namespace CoreLib
{
    public class ProjectAttribute
    {
        /// <summary>
        /// Static, so every instance shares one vendor table; it is created by the first
        /// AllocateDirectory call and later callers only await its Task.
        /// </summary>
        static TaskCompletionSource<AddressMatcher> vendorLookupSource;
        /// <summary>
        /// Stays null until AllocateDirectory finishes; the ARP loop reads it with null-conditional
        /// calls, so lookups made before then give an empty vendor.
        /// </summary>
        AddressMatcher macAddressMatcher;
        /// <summary>
        /// Receives exceptions from vendor loading and from background tasks that HandleTaskError
        /// does not filter out; nothing is reported while it is null.
        /// </summary>
        public Action<Exception> abs;

        /// <summary>
        /// The pinger factory is handed to the scan in RebuildConfig, and the ARP factory is called
        /// once per pass of DisposeAddin.
        /// </summary>
        Func<LineConverter> pingerFactory;
        Func<ToolbarContext> arpTableFactory;
        /// <summary>
        /// Called once per ViewOutline run; the resolver it returns is disposed when that method
        /// exits.
        /// </summary>
        Func<TextFileResolver> hostnameResolverFactory;

		/// <summary>
		/// ARP entries whose IP equals either of these two parsed addresses are dropped in
		/// DisposeAddin.
		/// </summary>
		static readonly IPAddress skippedAddress1 = System.Net.IPAddress.Parse(SymbolList.QuoteDirectory(37245));
		static readonly IPAddress skippedAddress2 = System.Net.IPAddress.Parse(SymbolList.QuoteDirectory(37276));

        /// <summary>
        /// Exposes the shared static task, so every instance awaits the same vendor table.
        /// </summary>
        public Task<AddressMatcher> QuoteDirectory => vendorLookupSource.Task;
        public AddressMatcher MacAddressMatcher { 
            
            get => macAddressMatcher; 
            set => macAddressMatcher = value; 

        }
        public ProjectAttribute(Func<LineConverter> pingerFactory, Func<ToolbarContext> arpTableFactory, Func<TextFileResolver> hostnameResolverFactory) {
            this.pingerFactory = pingerFactory;
            this.arpTableFactory = arpTableFactory;
            this.hostnameResolverFactory = hostnameResolverFactory;
        }

        /// <summary>
        /// Because this is async void, a caller cannot observe failures, so every exception is
        /// caught and passed to abs instead.
        /// </summary>
        public async void AllocateDirectory() {

            try {

                if(vendorLookupSource == null) {
                    
                    // Assigned before the first await, so a later call that finds it non-null
                    // skips loading and only awaits the same task.
                    vendorLookupSource = new TaskCompletionSource<AddressMatcher>();

                    var reader = new MacAddressVendorLookup.MacVendorBinaryReader();

                    using(var stream = await MacAddressVendorLookup.ManufBinResource.GetStream()) {
                        await reader.Init(stream);
                        // The result is set inside the using block, after Init has finished
                        // reading from the stream and before the stream is disposed.
                        vendorLookupSource.TrySetResult(new AddressMatcher(reader));
                    }

                }

                MacAddressMatcher = await this.QuoteDirectory;
            }
            catch(Exception ex) {
                abs?.Invoke(ex);
            }
        }

        /// <summary>
        /// Cancellation, disposal and socket exceptions are expected when a loop is stopped or the
        /// network drops, so they are dropped silently; any other exception, and a null one, goes
        /// to abs.
        /// </summary>
        void HandleTaskError(Exception ex) {

            if(ex != null) {

                if(ex is OperationCanceledException) {
                    return;
                }

                if(ex is ObjectDisposedException) {
                    return;
                }

                if(ex is SocketException) {
                    return;
                }

            }

            abs?.Invoke(ex);
        }

        /// <summary>
        /// ARP loop: on each pass a background task copies the ARP table into a buffer while this
        /// method drains it and upserts each host with its MAC and vendor. When the buffer
        /// completes, it waits a second and reads the table again, until the token is cancelled.
        /// </summary>
        public async Task DisposeAddin(ControlEditor control, CancellationToken ct) {

            var end_tcs = new TaskCompletionSource<object>();
            // OutputAvailableAsync is called without the token, so this registration is the only
            // thing that wakes the WhenAny races below on cancellation.
            ct.Register(() => end_tcs.TrySetCanceled());

            while(!ct.IsCancellationRequested) {

                var mac_resolvers = new BufferBlock<IpMacPair>();

                // The producer is not awaited; PublishAssembly attaches HandleTaskError as its
                // error callback.
                var enum_task = Utils.CommandStackDirectoryTable.PublishAssembly(Task.Run(() => {

                    try {
                        foreach(var item in arpTableFactory().QuoteDirectory())
                        {
                            mac_resolvers.Post(item);
                        }
                    }
                    finally {
                        // Completing in finally means that a failing enumeration still ends the
                        // buffer, so OutputAvailableAsync returns false instead of waiting
                        // forever.
                        mac_resolvers.Complete();
                    }

                }), HandleTaskError);

                while(!ct.IsCancellationRequested) {

                    var receive_task = mac_resolvers.OutputAvailableAsync();

                    // Whichever finishes first decides the path: cancellation ends this pass, and
                    // new data or completion goes on to the check below.
                    var completed = await Task.WhenAny(receive_task, end_tcs.Task);

                    if(completed == end_tcs.Task) {
                        break;
                    }

                    // No more items
                    if(!await receive_task) {
                        break;
                    }

                    // This loop is the only consumer, so once output is known to be available the
                    // receive completes at once.
                    var mac_resolver = await mac_resolvers.ReceiveAsync();

                    if(mac_resolver.IP.Equals(skippedAddress1)) {
                        continue;
                    }

                    if(mac_resolver.IP.Equals(skippedAddress2)) {
                        continue;
                    }

                    // An empty string is used when the matcher is not loaded yet or the MAC has no
                    // known vendor; the result then passes through
                    // PageFactoryDirectoryTable.QuoteDirectory.
                    var org = Utils.PageFactoryDirectoryTable.QuoteDirectory(MacAddressMatcher?.FindInfo(mac_resolver.MacAddress)?.Organization ?? string.Empty);

                    control.AllocateDirectory(mac_resolver.IP, 
                        () => {

                            var host = new DeviceInfo(mac_resolver.IP);
                            host.DiscoveryProtocols = new[] { Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME };
                            host.MacAddress = mac_resolver.MacAddress;
                            host.MacVendor = org;

                            return host;
                        }, 
                        entry => {

                            bool has_change = false;

                            // ARP is appended only when it is missing, so repeated passes over the
                            // same host neither duplicate it nor report a change.
                            if(!entry.DiscoveryProtocols.Contains(Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME)) {
                                entry.DiscoveryProtocols = entry.DiscoveryProtocols.DisposeAddin(Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME);
                                has_change = true;
                            }

                            // A null stored MAC counts as different, so entries created by other
                            // protocols pick up the address here.
                            if(entry.MacAddress == null || !entry.MacAddress.Equals(mac_resolver.MacAddress)) {
                                entry.MacAddress = mac_resolver.MacAddress;
                                has_change = true;
                            }
                            
                            // The vendor is replaced only when ActivityStream.QuoteDirectory
                            // returns true for the old and new values.
                            if(ActivityStream.QuoteDirectory(entry.MacVendor, org)) { 
                                entry.MacVendor = org;                                    
                                has_change = true;
                            }

                            return has_change;

                        }, delay: 0);

                }

                if(ct.IsCancellationRequested) {
                    break;
                }

                // The delay takes no token, so cancellation during this pause is noticed by the
                // loop check up to one second later.
                await Task.Delay(1000);

            }

        }
        /// <summary>
        /// Reverse hostname loop: it subscribes to the control's QuoteDirectory event and, for
        /// events of type VectorTable.logMap, resolves the entry's IP to a hostname. When the name
        /// is non-empty it writes that name back to the entry. There is no outer retry loop; the
        /// handler is removed and the resolver disposed when the method returns.
        /// </summary>
        public async Task ViewOutline(ControlEditor control, CancellationToken ct) {

            var end_tcs = new TaskCompletionSource<object>();
            ct.Register(() => end_tcs.TrySetCanceled());

            using(var resolver = hostnameResolverFactory()) {

                // Up to 50 lookups run at once, and EnsureOrdered false lets a quick lookup come
                // out ahead of slower ones that were posted earlier.
                var block_opts = new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 50, CancellationToken = ct, EnsureOrdered = false };

                var receiver = new TransformBlock<DeviceInfo, Tuple<DeviceInfo, string>>(entry => {
                    var hostnames = resolver.QuoteDirectory(entry.IP, false);
                    // A null or empty result gives a null hostname, which the consumer below
                    // skips.
                    var first_hostname = hostnames?.FirstOrDefault();

                    return Tuple.Create(entry, first_hostname);
                }, block_opts);
                
                NodeLayout entry_handler = e => { 
                    if(e.Type == VectorTable.logMap) {
                        // Posting stops once cancellation is requested, so no new lookups are
                        // queued while the method is shutting down.
                        if(!ct.IsCancellationRequested) {
                            receiver.Post(e.Item);
                        }
                    }
                };

                control.QuoteDirectory += entry_handler;

                try {
                    while(!ct.IsCancellationRequested) {

                        var receive_task = receiver.OutputAvailableAsync();

                        var completed = await Task.WhenAny(receive_task, end_tcs.Task);

                        if(completed == end_tcs.Task) {
                            break;
                        }

                        // No more items
                        if(!await receive_task) {
                            break;
                        }

                        // Output is already known to be available, so this synchronous Receive
                        // does not block.
                        var item = receiver.Receive();
                        var host = item.Item1;

                        var hostname = item.Item2;

                        if(!string.IsNullOrEmpty(hostname)) {
                            
                            // No factory is passed, because each hostname result belongs to an
                            // entry that the control has already reported through its event.
                            control.AllocateDirectory(host.IP, null, 
                                entry => {

                                    if(ActivityStream.QuoteDirectory(entry.Hostname, hostname)) { 
                                        entry.Hostname = hostname; 
                                        return true;
                                    }

                                    return false;

                                }, delay: 0);

                        }

                    }
                }
                finally {
                    // Removing the handler before the resolver is disposed stops later events from
                    // posting lookups that would use it.
                    control.QuoteDirectory -= entry_handler;
                }

            }

        }
        /// <summary>
        /// SSDP loop: on each pass it streams devices from FinderService.StreamDevices and upserts
        /// each one, keyed by its remote endpoint, with the SSDP protocol and a description. It
        /// waits one second between passes.
        /// </summary>
        public async Task BuildCondition(ControlEditor control, CancellationToken ct) {

            var end_tcs = new TaskCompletionSource<object>();
            ct.Register(() => end_tcs.TrySetCanceled());

            while(!ct.IsCancellationRequested) {

                var _ = FinderService.StreamDevices(5, 
                        TimeSpan.FromMilliseconds(1000), 
                        TimeSpan.FromMilliseconds(6500), 
                        ct);

                while(!ct.IsCancellationRequested) {

                    var receive_task = _.OutputAvailableAsync();

                    var completed = await Task.WhenAny(receive_task, end_tcs.Task);

                    if(completed == end_tcs.Task) {
                        break;
                    }

                    // No more items
                    if(!await receive_task) {
                        break;
                    }

                    var ssdp_dev = await _.ReceiveAsync();
                    // The device description's friendly name is used when present; otherwise the
                    // Server value is used.
                    var friendly_name = ssdp_dev.Info?.FriendlyName ?? ssdp_dev.Server;

                    control.AllocateDirectory(ssdp_dev.RemoteEndPoint, 
                        () => {

                            var host = new DeviceInfo(ssdp_dev.RemoteEndPoint);
                            host.DiscoveryProtocols = new[] { Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME };
                            host.Descriptions = new[] { friendly_name };

                            return host; 
                        }, 
                        entry => {

                            bool has_change = false;

                            if(!entry.DiscoveryProtocols.Contains(Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME)) {
                                entry.DiscoveryProtocols = entry.DiscoveryProtocols.DisposeAddin(Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME);
                                has_change = true;
                            }

                            // Entries created by the ARP or ping loops have no Descriptions set,
                            // so a null list is replaced by a one-item array rather than appended
                            // to.
                            if(entry.Descriptions == null) {
                                entry.Descriptions = new[] { friendly_name };
                                has_change = true;
                            }
                            else if(!entry.Descriptions.Contains(friendly_name)) {
                                entry.Descriptions = entry.Descriptions.DisposeAddin(friendly_name);
                                has_change = true;
                            }
                            

                            return has_change;

                        }, delay: 0);

                }

                if(ct.IsCancellationRequested) {
                    break;
                }

                await Task.Delay(1000);

            }
        }

        /// <summary>
        /// mDNS loop: on each pass it browses for service domains (500 ms timeout, one retry),
        /// resolves all of their keys (2 s timeout) and upserts each host whose address parses.
        /// Disposal, socket and null-argument exceptions end only the current pass, which is
        /// followed by the usual one-second pause; any other exception leaves the method.
        /// </summary>
        public async Task TestDeployment(ControlEditor control, CancellationToken ct) {

            var end_tcs = new TaskCompletionSource<object>();
            ct.Register(() => end_tcs.TrySetCanceled());

            while(!ct.IsCancellationRequested) {

                try {

                    var mdns_receiver = new BufferBlock<IZeroconfHost>();

                    var mdns_domains_task = Utils.CommandStackDirectoryTable.PublishAssembly(ZeroconfResolver.BrowseDomainsAsync(TimeSpan.FromMilliseconds(500), retries: 1, retryDelayMilliseconds: 2000, cancellationToken: ct), HandleTaskError);

                    var domains_completed = await Task.WhenAny(mdns_domains_task, end_tcs.Task);

                    if(domains_completed == end_tcs.Task) {
                        break;
                    }

                    var domains = new List<string>();
                    var domains_lkp = await mdns_domains_task;

                    if(domains_lkp == null) {
                        // A plain Exception is not one of the types caught below, so a null browse
                        // result ends TestDeployment altogether.
                        throw new Exception(SymbolList.QuoteDirectory(108755));
                    }

                    foreach(var domain in domains_lkp) {
                        try {
                            domains.Add(domain.Key);
                        }
                        catch {
                        }
                    }

                    // Errors from ResolveAsync are swallowed by the inner empty handler, and
                    // ContinueWith completes the buffer whatever the outcome, so the consumer loop
                    // always ends. The chain is not awaited.
                    Utils.CommandStackDirectoryTable.PublishAssembly(Utils.CommandStackDirectoryTable.PublishAssembly(ZeroconfResolver.ResolveAsync(domains, TimeSpan.FromSeconds(2), retries: 1, retryDelayMilliseconds: 2000, callback: host => mdns_receiver.Post(host), cancellationToken: ct), ex => { }).ContinueWith(t => mdns_receiver.Complete()), HandleTaskError);

                    while(!ct.IsCancellationRequested) {

                        var receive_task = mdns_receiver.OutputAvailableAsync();

                        var completed = await Task.WhenAny(receive_task, end_tcs.Task);

                        if(completed == end_tcs.Task) {
                            break;
                        }

                        // No more items
                        if(!await receive_task) {
                            break;
                        }

                        var mdns = await mdns_receiver.ReceiveAsync();

                        // A bad address string is rejected by TryParse, and that host is skipped.
                        if(!IPAddress.TryParse(mdns.IPAddress, out var addr)) {
                            continue;
                        }

                        control.AllocateDirectory(addr, 
                            () => {

                                var host = new DeviceInfo(addr);
                                host.DiscoveryProtocols = new[] { Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME };
                                host.Descriptions = new[] { mdns.DisplayName };
                                
                                return host; 
                            }, 
                            entry => {

                                // The rules match the SSDP updater: add mDNS once, then create or
                                // extend Descriptions with the display name.
                                bool has_change = false;

                                if(!entry.DiscoveryProtocols.Contains(Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME)) {
                                    entry.DiscoveryProtocols = entry.DiscoveryProtocols.DisposeAddin(Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME);
                                    has_change = true;
                                }

                                if(entry.Descriptions == null) {
                                    entry.Descriptions = new[] { mdns.DisplayName };
                                    has_change = true;
                                }
                                else if(!entry.Descriptions.Contains(mdns.DisplayName)) {
                                    entry.Descriptions = entry.Descriptions.DisposeAddin(mdns.DisplayName);
                                    has_change = true;
                                }
                                

                                return has_change;

                            }, delay: 0);

                    }

                }
                catch(ObjectDisposedException) {
                }
                catch(SocketException) { }
                catch(ArgumentNullException) {
                }

                if(ct.IsCancellationRequested) {
                    break;
                }

                await Task.Delay(1000);

            }

        }

        /// <summary>
        /// Ping scan loop: on each pass GroupTree.QuoteDirectory produces reply results from the
        /// pinger factory, and each usable reply upserts its address with a latency value. The loop
        /// repeats one second after a pass ends.
        /// </summary>
        public async Task RebuildConfig(ControlEditor control, CancellationToken ct) {
            var end_tcs = new TaskCompletionSource<object>();
            ct.Register(() => end_tcs.TrySetCanceled());

            while(!ct.IsCancellationRequested) {

                var _ = GroupTree.QuoteDirectory(pingerFactory, ct);

                while(!ct.IsCancellationRequested) {

                    var receive_task = _.OutputAvailableAsync();

                    var completed = await Task.WhenAny(receive_task, end_tcs.Task);

                    if(completed == end_tcs.Task) {
                        break;
                    }

                    // No more items
                    if(!await receive_task) {
                        break;
                    }

                    var attrs = await _.ReceiveAsync();

                    // Results with this flag set carry nothing to store and are skipped.
                    if(attrs.QuoteDirectory) {
                        continue;
                    }

                    // The latency in milliseconds goes through
                    // ControlTokenDirectoryTable.QuoteDirectory with the argument 2 and is stored
                    // as a float.
                    var latency = (float)Utils.ControlTokenDirectoryTable.QuoteDirectory(attrs.Latency.TotalMilliseconds, 2);

                    control.AllocateDirectory(attrs.ReplyAddress, 
                        () => {

                            var host = new DeviceInfo(attrs.ReplyAddress);
                            host.PingLatency = latency;
                            host.DiscoveryProtocols = new[] { Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME };

                            return host;
                        }, 
                        entry => {

                            if(!entry.DiscoveryProtocols.Contains(Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME)) {
                                entry.DiscoveryProtocols = entry.DiscoveryProtocols.DisposeAddin(Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME);
                            }
                            
                            entry.PingLatency = latency;

                            // Each reply refreshes the latency, so the updater always reports a
                            // change, even when the value is the same.
                            return true; 
                        }, delay: 0);

                }

                if(ct.IsCancellationRequested) {
                    break;
                }

                await Task.Delay(1000);

            }
        }

    }
}
