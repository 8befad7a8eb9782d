using Seldevel.NetworkDiscovery;

namespace CoreLib
{
    /// <summary>
    /// Describes a scan progress step of a discovery protocol
    /// </summary>
    public class EmulatorFactory
    {
        /// <summary>
        /// A value indicating which protocol was used for discovery
        /// </summary>
        public VectorTable Type { get; set; }

        /// <summary>
        /// The discovered item
        /// </summary>
        public DeviceInfo Item { get; set; }

        /// <summary>
        /// The index in the collection of discovered items
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The discovered device ID
        /// </summary>
        public long SentinelID { get; set; }
    }
}
