// Stands in for the message classes of the MagHubShared library of the cloud hub (not served by any
// registry): plain data with the members the engine sets and reads.

namespace MagHubShared.Messaging.Messages
{
    public class DatabaseSet
    {
    }
}

namespace MagHubShared.Messaging.Messages.HubMessages
{
    public class BetaEndedMessage
    {
    }

    public class SentinelDeletedMessage
    {
    }
}

namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    public class LndRequestMessage
    {
        public string MagnetoUniqueID { get; set; }
        public string RequestGuid { get; set; }
        public bool UseProtocolArp { get; set; }
        public bool UseProtocolSsdp { get; set; }
        public bool UseProtocolSubnetPing { get; set; }
        public bool UseProtocolZeroconf { get; set; }
    }

    public class LndStopMessage
    {
    }

    public class StartMessage
    {
    }

    public class PauseMessage
    {
    }

    public class CloseMessage
    {
    }

    public class SetSettingsMessage
    {
    }
}

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    public class LndDeviceData
    {
        public string IP { get; set; }
        public string Hostname { get; set; }
        public string MacAddress { get; set; }
        public string MacVendorInfo { get; set; }
        public float ResponseLatency { get; set; }
        public string[] Descriptions { get; set; }
        public string[] DiscoveryProtocols { get; set; }
    }

    public class LndDataMessage
    {
        public long SentinelID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public string RequestGuid { get; set; }
        public LndDeviceData[] LndDevices { get; set; }
    }

    public class HostMessageData
    {
        public long ObjectID { get; set; }
        public long HostID { get; set; }
        public string IPAddress { get; set; }
        public string Hostname { get; set; }
        public string Alias { get; set; }
    }

    public class RouteMessageData
    {
        public long ObjectID { get; set; }
        public int[] HostIDs { get; set; }
    }

    public class SampleSetMessageData
    {
        public long ObjectID { get; set; }
        public long SampleSetDateTime { get; set; }
        public bool IsStartTrace { get; set; }
        public byte[] Latencies { get; set; }
        public long RouteID { get; set; }
        public uint TraceInterval { get; set; }
    }

    public class CommentMessageData
    {
        public long ObjectID { get; set; }
        public long CommentID { get; set; }
        public string CommentValue { get; set; }
        public long DateTime { get; set; }
    }

    public class ExceptionBundleMessageData
    {
        public long ObjectID { get; set; }
        public string ExceptionBundleJson { get; set; }
    }

    public class BatchUpdateMessage
    {
    }

    public class LndRequestAcceptedMessage
    {
    }

    public class CreateNewSessionResultMessage
    {
    }
}
