/*
 * Keeps one IPacketGeneratorSettings in a static field, null until assigned.
 */
using Seldevel.PacketGenerator;
using MagHubClient;

namespace CoreLib
{
    sealed class EmulatorTable
    {
        internal static IPacketGeneratorSettings currentFilter;
    }
}
