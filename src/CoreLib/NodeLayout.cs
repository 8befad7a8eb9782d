/*
 * Void callback type receiving an EmulatorFactory; PageEventArgs holds one in a static field.
 */
using Seldevel.PacketGenerator;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using Seldevel.Persistence;

namespace CoreLib
{
    public delegate void NodeLayout(EmulatorFactory args);
}
