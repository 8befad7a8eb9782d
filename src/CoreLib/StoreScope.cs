/*
 * Void callback type receiving a PackageService named sampleSet and a createdNewRoute flag.
 */
using Seldevel.PacketGenerator;

namespace CoreLib
{
    public delegate void StoreScope(PackageService sampleSet, bool createdNewRoute);
}
