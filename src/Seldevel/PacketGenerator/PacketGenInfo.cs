using System;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// One packet generator a collector can choose by ID: how to make its settings and the
    /// generator itself.
    /// </summary>
    public class PacketGenInfo
    {
        public string ID { get; set; }

        public Func<PacketGenInfo, IPacketGeneratorSettings> CreateSettings { get; set; }

        public Func<IPacketGenerator> CreateGenerator { get; set; }
    }
}
