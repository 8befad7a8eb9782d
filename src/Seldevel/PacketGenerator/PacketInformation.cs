/*
 * Describes one probe packet of a trace and records what happened to it. The constructor fixes the
 * send parameters. SetSentNow or SetSentAtDate stamps the send time, and then a reply, timeout,
 * not-participating or ignored setter fills in the outcome. Latency doubles as the outcome code: a
 * non-negative value is milliseconds, while -1, -2 and -3 mean timed out, not participating and
 * ignored. Send and reply stamps must come from the same clock, so each send setter pairs with
 * particular reply setters.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Seldevel.PacketGenerator
{
    public class PacketInformation
    {
        public PacketInformation(string collectorID,
            DateTime traceDateTime,
            IPAddress targetAddress,
            string packetTypeID,
            ushort hop, int packetSize,
            TimeSpan timeout, TimeSpan timeToSend,
            byte tos, byte[] cargo,
            bool allowFragmentation,
            string networkInterface)
        {
            CollectorID = collectorID;
            TargetAddress = targetAddress;
            TraceDateTime = traceDateTime;
            PacketTypeID = packetTypeID;
            Hop = hop;
            PacketSize = packetSize;
            Timeout = timeout;
            TimeToSend = timeToSend;
            ToS = tos;
            Cargo = cargo;
            AllowFragmentation = allowFragmentation;
            NetworkInterface = networkInterface;
        }

        /// <summary>
        /// This is static and writable, so changing it moves the hop value that MakeTargetProbe and
        /// IsTargetProbe use for every instance.
        /// </summary>
        public static ushort MaxTTL = 255;

        public string CollectorID { get; private set; }
        public DateTime TraceDateTime { get; private set; }
        public IPAddress TargetAddress { get; private set; }
        public IPAddress ReplyAddress { get; private set; }
        public string PacketTypeID { get; private set; }
        public ushort Hop { get; private set; }
        public int PacketSize { get; private set; }
        public byte ToS { get; private set; }
        public byte[] Cargo { get; private set; }
        public bool AllowFragmentation { get; private set; }
        public TimeSpan Timeout { get; private set; }
        public TimeSpan TimeToSend { get; private set; }
        public float Latency { get; private set; }
        /// <summary>
        /// Exact float equality works here because the setters store these sentinel values exactly.
        /// </summary>
        public bool IsTimeout => Latency == -1;
        public bool IsNotParticipating => Latency == -2;
        public bool IsTimeoutOrNotParticipating => Latency == -1 || Latency == -2;
        public bool IsIgnore => Latency == -3;
        public string RefusedMessage { get; private set; }
        public string NetworkInterface { get; private set; }
        public long TimeSent { get; private set; }
        public IPacketGeneratorSettings GeneratorSettings { get; set; }
        public long TimeoutTimestamp { get; private set; }
        public bool IsIPv4 => TargetAddress.AddressFamily == AddressFamily.InterNetwork;
        public bool IsIPv6 => TargetAddress.AddressFamily == AddressFamily.InterNetworkV6;

        public void SetDidTimeout()
        {
            // Using IPAddress.None rather than null lets IsTargetIP call Equals without a null
            // reference. This overload leaves any earlier RefusedMessage in place.
            ReplyAddress = IPAddress.None;
            Latency = -1;
        }

        public void SetDidTimeout(string msg)
        {
            ReplyAddress = IPAddress.None;
            Latency = -1;
            RefusedMessage = msg;
        }

        public void SetReplyAddress(IPAddress address)
        {
            ReplyAddress = address;
        }

        /// <summary>
        /// TimeSent and TimeoutTimestamp are both on DockingPaneAttribute's clock, the one replies
        /// are stamped and timeouts are checked with.
        /// </summary>
        public void SetSentNow()
        {
            TimeSent = CoreLib.DockingPaneAttribute.QuoteDirectory();
            // Timeout.Ticks is added straight to the clock value, so a 2 s Timeout puts
            // TimeoutTimestamp 20,000,000 units after TimeSent.
            TimeoutTimestamp = TimeSent + Timeout.Ticks;
        }

        public void SetSentAtDate(DateTime dt, long stopwatchNowTimestamp)
        {
            // Here TimeSent is in DateTime ticks while TimeoutTimestamp is based on the supplied
            // stopwatch value. The reply must therefore be recorded with SetDidReplyAtDate, not
            // SetDidReplyNow or SetDidReplyAtTimestamp.
            TimeSent = dt.Ticks;
            TimeoutTimestamp = stopwatchNowTimestamp + Timeout.Ticks;
        }

        public void SetDidReplyNow()
        {
            // The tick difference becomes milliseconds; for example, 15,000 ticks gives 1.5. The
            // result is only meaningful after SetSentNow has put TimeSent on the same clock.
            Latency = (float)(TimeSpan.FromTicks(CoreLib.DockingPaneAttribute.QuoteDirectory() - TimeSent).TotalMilliseconds);
        }

        public void SetDidReplyAtDate(DateTime dt)
        {
            Latency = (float)(TimeSpan.FromTicks(dt.Ticks - TimeSent).TotalMilliseconds);
        }

        public void SetDidReplyAtTimestamp(long timeReceived)
        {
            // timeReceived must be on the DockingPaneAttribute clock, matching a TimeSent set by
            // SetSentNow.
            Latency = (float)(TimeSpan.FromTicks(timeReceived - TimeSent).TotalMilliseconds);
        }

        public void SetLatency(float latency)
        {
            // The value is stored as given, so a caller can also set one of the sentinel codes
            // directly.
            Latency = latency;
        }

        public void MakeTargetProbe()
        {
            Hop = MaxTTL;
        }

        public bool IsTargetProbe => Hop == MaxTTL;

        /// <summary>
        /// ReplyAddress is only assigned by the setters, so read this after one of them has run.
        /// </summary>
        public bool IsTargetIP => ReplyAddress.Equals(TargetAddress);

        public void SetNotParticipating(string message = null)
        {
            ReplyAddress = IPAddress.None;
            Latency = -2;
            // Unlike the argument-free SetDidTimeout, this always overwrites RefusedMessage,
            // storing null when no message is given.
            RefusedMessage = message;
        }

        public void SetIgnored()
        {
            ReplyAddress = IPAddress.None;
            // RefusedMessage is left as it was.
            Latency = -3;
        }
    }
}
