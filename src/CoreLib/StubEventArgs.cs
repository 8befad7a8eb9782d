/*
 * Void callback type receiving one PacketInformation named packet.
 */
using Seldevel.Persistence;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    public delegate void StubEventArgs(PacketInformation packet);
}
