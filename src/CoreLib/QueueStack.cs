namespace CoreLib
{
    /// <summary>
    /// The ICMP packet definitions the packet generators use: the message types and echo packets
    /// of IcmpProtocol under the names the generators call them by.
    /// </summary>
    public static class QueueStack
    {
        /// <summary>
        /// ICMPv4 message types, in IcmpProtocol.Icmpv4MessageType's order.
        /// </summary>
        public enum DockingPaneInfo : byte
        {
            currentFilter = IcmpProtocol.Icmpv4MessageType.EchoReply,
            logMap = IcmpProtocol.Icmpv4MessageType.EchoRequest,
            idToken = IcmpProtocol.Icmpv4MessageType.Timestamp,
            lastTimer = IcmpProtocol.Icmpv4MessageType.TimestampReply,
            namesHeader = IcmpProtocol.Icmpv4MessageType.InformationRequest,
            variableHandle = IcmpProtocol.Icmpv4MessageType.InformationReply,
            previousWindow = IcmpProtocol.Icmpv4MessageType.Unassigned,
            fontMap = IcmpProtocol.Icmpv4MessageType.DestinationUnreachable,
            previousFilter = IcmpProtocol.Icmpv4MessageType.SourceQuench,
            managerList = IcmpProtocol.Icmpv4MessageType.Redirect,
            parentSession = IcmpProtocol.Icmpv4MessageType.TimeExceeded,
            wrapperCollection = IcmpProtocol.Icmpv4MessageType.ParameterProblem
        }

        /// <summary>
        /// ICMPv6 message types. previousWindow and fontMap are the echo kinds, which
        /// ReferenceTree.ConnectDevice reads with no header in front; the error kinds carry the
        /// original packet (48 bytes).
        /// </summary>
        public enum ActivatorService : byte
        {
            currentFilter = IcmpProtocol.Icmpv6MessageType.DestinationUnreachable,
            logMap = IcmpProtocol.Icmpv6MessageType.PacketTooBig,
            idToken = IcmpProtocol.Icmpv6MessageType.TimeExceeded,
            lastTimer = IcmpProtocol.Icmpv6MessageType.ParameterProblem,
            namesHeader = IcmpProtocol.Icmpv6MessageType.EchoRequest,
            variableHandle = IcmpProtocol.Icmpv6MessageType.EchoReply,
            previousWindow = IcmpProtocol.Icmpv6MessageType.EchoRequest,
            fontMap = IcmpProtocol.Icmpv6MessageType.EchoReply
        }

        /// <summary>
        /// ICMPv4 echo packet: type, code, identifier, sequence number and data.
        /// </summary>
        public class NodeProvider
        {
            public DockingPaneInfo currentFilter;
            public byte bor;
            public ushort bos;
            public ushort logMap;
            public byte[] bot;

            public byte[] QuoteDirectory()
            {
                return new IcmpProtocol.Icmpv4Packet { Type = (IcmpProtocol.Icmpv4MessageType)currentFilter, Code = bor, Identifier = bos, SequenceNumber = logMap, Data = bot }.ToBytes();
            }
        }

        /// <summary>
        /// ICMPv6 echo packet: type, code, identifier, sequence number and data.
        /// </summary>
        public class DeviceLoader
        {
            public ActivatorService currentFilter;
            public byte boo;
            public ushort logMap;
            public ushort idToken;
            public byte[] boq;

            public byte[] QuoteDirectory()
            {
                return new IcmpProtocol.Icmpv6Packet { Type = (IcmpProtocol.Icmpv6MessageType)currentFilter, Code = boo, Identifier = logMap, SequenceNumber = idToken, Data = boq }.ToBytes();
            }
        }
    }
}
