/*
 * Void callback type receiving an ISquad parameter named runningSquad.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    public delegate void EmulatorTree(ISquad runningSquad);
}
