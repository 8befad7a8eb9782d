/*
 * Delegate type that produces an IMetaStuff from a PacketGenInfo and an IPacketGeneratorSettings.
 */
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace CoreLib
{
    public delegate IMetaStuff PartitionLayout(PacketGenInfo info, IPacketGeneratorSettings genSettings);
}
