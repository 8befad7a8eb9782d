/*
 * Sends ICMP echo requests over IPv4 and IPv6 sockets and matches each reply to the request that
 * caused it. SendPackets checks each request and queues it. A long-running send loop gives the
 * request a 16-bit sequence, registers it in callbackQs under that sequence and transmits it. Two
 * receive loops pass replies to ReceiveIterator, which removes the matching entry and raises
 * OnPacketResponse, while a timeout loop removes entries whose deadline has passed and reports
 * them as timed out. Start must run before queued requests go out, and send and parse errors on
 * the worker threads go to ContextException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    [Obsolete("This generator is unsupported, instead use IcmpSocketsPInvoke")]
    public class ConfigConverter : IPacketGenerator
    {
        public const string VersionString = "IcmpSocketsManaged";

        /// <summary>
        /// Holds a timestamp, a byte array and an endpoint, all set once in the constructor; the
        /// private setters keep them read-only outside the class.
        /// </summary>
        private class StoreConverter
        {
            public StoreConverter (long timestamp, EndPoint endPoint, byte[] bufferVec)
            {
                Timestamp = timestamp;
                Buffer    = bufferVec;
                EndPoint  = endPoint;
            }

            public long Timestamp { get; private set; }
            public byte[] Buffer { get; private set; }
            public EndPoint EndPoint { get; private set; }
        }

        /// <summary>
        /// Queue between SendPackets, which adds, and SendLoop, which consumes. After Stop calls
        /// CompleteAdding, Add throws InvalidOperationException and the consuming loop ends once
        /// the queue drains.
        /// </summary>
        private BlockingCollection<PacketInformation> sendQ = new BlockingCollection<PacketInformation>();
        /// <summary>
        /// Requests awaiting a reply, keyed by their sequence number. The send methods add entries,
        /// and ReceiveIterator and CheckTimeouts both remove them with TryRemove, so only whichever
        /// comes first reports a request.
        /// </summary>
        private ConcurrentDictionary<ushort, PacketInformation> callbackQs = new ConcurrentDictionary<ushort, PacketInformation>();

        #pragma warning disable CS0067
        #pragma warning disable CS0169
        #pragma warning disable CS0414
        #pragma warning disable CS0219
        private readonly CancellationTokenSource cancelToken = new CancellationTokenSource();
        private CancellationToken cancellationToken;
        /// <summary>
        /// Wakes the timeout loop: the send methods set it on each registration so the nearest
        /// deadline is recomputed, and Stop sets it so cancellation is seen.
        /// </summary>
        private readonly AutoResetEvent threadEvent = new AutoResetEvent(false);
        /// <summary>
        /// SendV4 waits on this for at most 30 ms after the TTL-1 probe.
        /// </summary>
        private AutoResetEvent udpThreadEvent = new AutoResetEvent(false);
        private bool running = false;

        private decimal packetsSent;
        private ushort outboundIcmpCount;
        /// <summary>
        /// Low 16 bits of the process ID, written as the echo identifier and checked on replies;
        /// process ID 70000 becomes 4464.
        /// </summary>
        private ushort processID;

        private Action _threadPrioritySetter;

        private Socket _v4RawSocket, _v6RawSocket;
        private byte[] basePayload;

        public decimal PacketsSent
        {
            get { return packetsSent; }
            set { packetsSent = value; }
        }

        public Action ThreadPrioritySetter
        {
            get { return _threadPrioritySetter; }
            set { _threadPrioritySetter = value; }
        }

        /// <summary>
        /// True once more than 10 requests wait in sendQ; exactly 10 still gives false.
        /// </summary>
        public bool IsOverScheduled
        {
            get { return sendQ.Count > 10; }
        }

        public event ViewDesigner ContextException;

        public event EventHandler<PacketInformation> OnPacketResponse;

        /// <summary>
        /// Captures the token before the tasks start, then builds basePayload once, with zero
        /// identifier and sequence and a one-byte body. Each call starts four more tasks, so
        /// EnsureStarted is the guarded entry.
        /// </summary>
        public void Start()
        {
            running = true;
            cancellationToken = cancelToken.Token;
            processID = (ushort)Process.GetCurrentProcess().Id;

            var payload = new QueueStack.NodeProvider();
            payload.currentFilter = QueueStack.DockingPaneInfo.logMap;
            payload.bor = 0;
            payload.bos = 0;
            payload.logMap = 0;
            payload.bot = new byte[1];
            basePayload = payload.QuoteDirectory();

            // Every task except the timeout loop calls ThreadPrioritySetter with no null check, so
            // it must be assigned before Start.
            Task.Factory.StartNew(RunReceiveV4, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(RunReceiveV6, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(RunSendLoop, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(RunTimeoutLoop, TaskCreationOptions.LongRunning);
        }

        public void EnsureStarted()
        {
            if (!running)
                Start();
        }

        /// <summary>
        /// Each step ends a different loop: CompleteAdding ends SendLoop's enumeration, Cancel ends
        /// the polling loops, and setting threadEvent wakes a timeout loop blocked with nothing
        /// pending. Receive loops check the token only after ReceiveFrom returns.
        /// </summary>
        public void Stop()
        {
            if (!running)
                return;

            running = false;
            sendQ.CompleteAdding();
            cancelToken.Cancel();
            threadEvent.Set();
        }

        /// <summary>
        /// Each request is checked just before it is queued, so an invalid one throws after earlier
        /// ones in the same call are already queued. IPv4 needs at least 28 bytes because SendV4
        /// builds PacketSize - 28 body bytes: 64 gives 36.
        /// </summary>
        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var request in packetRequests)
            {
                switch (request.TargetAddress.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        if (request.PacketSize < 28)
                            throw new ArgumentException(string.Format("Packet size must be at least {0} bytes", (short)28));
                        break;
                    case AddressFamily.InterNetworkV6:
                        break;
                    default:
                        throw new ArgumentException(string.Format("Unsupported IP address family: {0}{1}", request.TargetAddress.AddressFamily, " (IPv4 and IPv6 only)"));
                }
                sendQ.Add(request);
            }
        }

        /// <summary>
        /// Each pass collects expired keys and the nearest future deadline, reports the expired
        /// requests, then sleeps until that deadline. A TimeoutTimestamp of 0 means no deadline, so
        /// that entry leaves only on a reply.
        /// </summary>
        private void CheckTimeouts()
        {
            Utils.StoreLayoutDirectoryTable.QuoteDirectory(string.Format(@"{0}", AssemblyPolicy.Tenant));
            var tHandle = new ManualResetEventSlim();
            while (!cancellationToken.IsCancellationRequested)
            {
                var removeQ = new List<ushort>();
                var timeoutCheck = DockingPaneAttribute.QuoteDirectory();
                var nearestTimestamp = long.MaxValue;
                foreach (var item in callbackQs)
                {
                    var timestamp = item.Value.TimeoutTimestamp;
                    if (timestamp != 0)
                    {
                        if (timestamp <= timeoutCheck)
                        {
                            removeQ.Add(item.Key);
                        }
                        else if (timestamp < nearestTimestamp)
                        {
                            nearestTimestamp = timestamp;
                        }
                    }
                }

                foreach (var timeout in removeQ)
                {
                    PacketInformation req;
                    if (callbackQs.TryRemove(timeout, out req))
                    {
                        req.SetDidTimeout();
                        if (OnPacketResponse != null)
                            OnPacketResponse(this, req);
                    }
                }

                if (nearestTimestamp > timeoutCheck)
                {
                    // Nothing pending: block until a send registers an entry or Stop sets the
                    // event.
                    if (nearestTimestamp == long.MaxValue)
                    {
                        threadEvent.WaitOne(); // wait for new entries
                    }
                    else
                    {
                        // Short waits use the local tHandle, which is never set, so they last the
                        // full 50 ms. Longer waits use threadEvent, so a new registration can end
                        // them early. With 200000 ticks left the loop sleeps 50 ms; with 1000000
                        // it waits up to 100 ms.
                        var span = nearestTimestamp - timeoutCheck;
                        if (span < 500000) // 50 ms
                            tHandle.Wait(TimeSpan.FromTicks(500000));
                        else
                            threadEvent.WaitOne(TimeSpan.FromTicks(span));
                    }

                }
            }
        }

        /// <summary>
        /// Runs on the receive thread that filled buf, before that thread's next ReceiveFrom, so
        /// the shared buffer stays stable while it is parsed. Any exception goes to
        /// ContextException and does not end the receive loop.
        /// </summary>
        private void ReceiveIterator(byte[] buf, int bufLen, IPAddress replyAddress) // this method is called within ReceiveV{4,6} threads
        {
            try
            {
                var timestamp = DockingPaneAttribute.QuoteDirectory();

                // IPv4 replies: the type byte sits at offset 20, after a 20-byte IPv4 header.
                // IPv6 replies come without the IP header, so their type is the first byte. Packets
                // of other types are ignored.
                short headerEnd;
                if (replyAddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    var type6 = (QueueStack.ActivatorService)buf[0];
                    if (type6 != QueueStack.ActivatorService.variableHandle && type6 != QueueStack.ActivatorService.idToken)
                        return;
                    headerEnd = ReferenceTree.ConnectDevice(type6);
                }
                else
                {
                    var type = (QueueStack.DockingPaneInfo)buf[20];
                    if ((byte)type == 0)
                        headerEnd = 20;
                    else if (type == QueueStack.DockingPaneInfo.parentSession)
                        headerEnd = 48;
                    else
                        return;
                }

                // Identifier and sequence sit 4 and 6 bytes past headerEnd; for a type-0 IPv4
                // reply they are read at offsets 24 and 26.
                var id = BitConverter.ToUInt16(buf, headerEnd + 4);
                var sequence = BitConverter.ToUInt16(buf, headerEnd + 6);
                if (id != processID) // original generator process id mismatch, ignore packet
                    return;

                PacketInformation request;
                // TryRemove turns a duplicate reply, or one that arrives after the timeout loop
                // has reported the request, into a no-op.
                if (callbackQs.TryRemove(sequence, out request))
                {
                    request.SetDidReplyAtTimestamp(timestamp);
                    request.SetReplyAddress(replyAddress);
                    OnPacketResponse(this, request);
                }
            }
            catch (Exception e)
            {
                ContextException?.Invoke(e, ConnectionAttribute.currentFilter);
            }
        }

        private void SendLoop()
        {
            _v4RawSocket = BuildV4Socket();
            _v4RawSocket.Blocking = true;
            _v6RawSocket = BuildV6Socket();
            _v6RawSocket.Blocking = true;
            try
            {
                foreach (var request in sendQ.GetConsumingEnumerable())
                {
                    // Sequences run 1 to 65535 and then restart at 1. At 65534 the increment gives
                    // index 65535 and the counter resets to 0, so the next index is 1 and 0 is
                    // never used. A reused sequence still awaiting a reply makes TryAdd throw in
                    // the send methods.
                    var index = ++outboundIcmpCount;
                    if (outboundIcmpCount == ushort.MaxValue)
                        outboundIcmpCount = 0;
                    switch (request.TargetAddress.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            SendV4(request, index);
                            break;
                        case AddressFamily.InterNetworkV6:
                            SendV6(request, index);
                            break;
                        default:
                            // AddressFamily unsupported by raw sockets
                            ContextException?.Invoke(new Exception(string.Format("Unsupported IP address family: {0}", request.TargetAddress.AddressFamily)), ConnectionAttribute.currentFilter);
                            break;
                    }
                }
            }
            catch(OperationCanceledException)
            {}
        }

        /// <summary>
        /// Binds its own ICMP socket to every local IPv4 address and hands each datagram to
        /// ReceiveIterator. Each ReceiveFrom overwrites endPoint with the sender, which becomes the
        /// reply address, and the 1024-byte buffer is reused for every read.
        /// </summary>
        private void ReceiveV4()
        {
            var v4Sock = BuildV4Socket();
            v4Sock.Bind(new IPEndPoint(IPAddress.Any, 0));
            EndPoint endPoint = new IPEndPoint(IPAddress.None, 0);
            var buf = new byte[1024];
            while (!cancellationToken.IsCancellationRequested)
            {
                var bufLen = v4Sock.ReceiveFrom(buf, ref endPoint);
                ReceiveIterator(buf, bufLen, ((IPEndPoint)endPoint).Address);
            }
        }

        private void ReceiveV6()
        {
            var v6Sock = BuildV6Socket();
            v6Sock.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));
            EndPoint endPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
            var buf = new byte[1024];
            while (!cancellationToken.IsCancellationRequested)
            {
                var bufLen = v6Sock.ReceiveFrom(buf, ref endPoint);
                ReceiveIterator(buf, bufLen, ((IPEndPoint)endPoint).Address);
            }
        }

        /// <summary>
        /// Tries a datagram ICMP socket first and falls back to a raw socket only when that throws
        /// SocketException. If the raw socket also fails, the inner catch reports and rethrows, and
        /// the outer catch reports the same exception again; BuildV6Socket does the same for
        /// ICMPv6.
        /// </summary>
        private Socket BuildV4Socket()
        {
            try
            {
                try
                {
                    return new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);
                }
                catch (SocketException) // maybe we don't have root access?
                {}

                try
                {
                    return new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                }
                catch (SocketException exc)
                {
                    ContextException?.Invoke(exc, ConnectionAttribute.currentFilter);
                    throw exc;
                }
            }
            catch (Exception ex)
            {
                ContextException?.Invoke(ex, ConnectionAttribute.currentFilter);
                throw ex;
            }
        }

        private Socket BuildV6Socket()
        {
            try
            {
                try
                {
                    return new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.IcmpV6);
                }
                catch (SocketException) // maybe we don't have root access?
                {}

                try
                {
                    return new Socket(AddressFamily.InterNetworkV6, SocketType.Raw, ProtocolType.IcmpV6);
                }
                catch (SocketException exc)
                {
                    ContextException?.Invoke(exc, ConnectionAttribute.currentFilter);
                    throw exc;
                }
            }
            catch (Exception ex)
            {
                ContextException?.Invoke(ex, ConnectionAttribute.currentFilter);
                throw ex;
            }
        }

        /// <summary>
        /// Builds an echo request with processID, the given sequence and PacketSize - 28 body bytes
        /// of value 32. A SocketException is dropped without a report, and the request stays in
        /// callbackQs, so only a reply or the timeout loop removes it. Other failures go to
        /// ContextException with the request's CollectorID.
        /// </summary>
        private void SendV4(PacketInformation request, ushort sequence)
        {
            var packet = new QueueStack.NodeProvider();
            packet.currentFilter = QueueStack.DockingPaneInfo.logMap;
            packet.bor = 0;
            packet.bos = processID;
            packet.logMap = sequence;
            packet.bot = Enumerable.Repeat((byte)32, request.PacketSize - 28).ToArray();
            var buffer = packet.QuoteDirectory();
            try
            {
                // Registered before sending so a fast reply always finds its request; a failed
                // add skips the send and is reported, as in SendV6.
                if (!callbackQs.TryAdd(sequence, request))
                    throw new Exception("Sequence number is already awaiting a reply");
                threadEvent.Set();
                if (AssemblyHelper.PublishAssembly)
                {
                    if (request.IsTargetProbe)
                    {
                        // Probe path: when both flags are true, basePayload goes out with TTL 1,
                        // and the send then waits up to 30 ms before the real packet.
                        _v4RawSocket.Ttl = 1;
                        _v4RawSocket.SendTo(basePayload, new IPEndPoint(request.TargetAddress, 0));
                        udpThreadEvent.WaitOne(30);
                    }
                }
                // Ttl is set before every send because one socket carries every IPv4 packet, each
                // with its own Hop.
                _v4RawSocket.Ttl = (short)request.Hop;
                request.SetSentNow();
                _v4RawSocket.SendTo(buffer, new IPEndPoint(request.TargetAddress, 0));
            }
            catch (SocketException)
            {}
            catch (Exception e)
            {
                ContextException?.Invoke(e, request.CollectorID);
            }
        }

        /// <summary>
        /// Registers the request before sending, as SendV4 does. The body length here is PacketSize
        /// - 48, built by StoreResolver.AllocateDirectory from the request's Cargo, and every
        /// exception is reported, socket errors included.
        /// </summary>
        private void SendV6(PacketInformation request, ushort sequence)
        {
            try
            {
                var packet = new QueueStack.DeviceLoader();
                packet.currentFilter = QueueStack.ActivatorService.namesHeader;
                packet.boo = 0;
                packet.logMap = processID;
                packet.idToken = sequence;
                packet.boq = StoreResolver.AllocateDirectory(request.PacketSize - 48, request.Cargo);
                var buffer = packet.QuoteDirectory();
                if (!callbackQs.TryAdd(sequence, request))
                    throw new Exception("Sequence number is already awaiting a reply");
                threadEvent.Set();
                _v6RawSocket.Ttl = (short)request.Hop;
                request.SetSentNow();
                _v6RawSocket.SendTo(buffer, new IPEndPoint(request.TargetAddress, 0));
            }
            catch (Exception e)
            {
                ContextException?.Invoke(e, request.CollectorID);
            }
        }

        private void RunReceiveV4()
        {
            ThreadPrioritySetter();
            ReceiveV4();
        }

        private void RunReceiveV6()
        {
            ThreadPrioritySetter();
            ReceiveV6();
        }

        private void RunSendLoop()
        {
            ThreadPrioritySetter();
            SendLoop();
        }

        /// <summary>
        /// Unlike the other three task entry points, the timeout loop does not call
        /// ThreadPrioritySetter.
        /// </summary>
        private void RunTimeoutLoop()
        {
            CheckTimeouts();
        }
    }
}
