/*
 * Packet-generator settings class derived from SettingsBase that adds no members; its constructor
 * does nothing.
 */
namespace CoreLib
{
    public class StubDictionary : Seldevel.Settings.SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings
    {
        #pragma warning disable CS0168
        #pragma warning disable CS0219
        public StubDictionary ()
        {
        }
        #pragma warning restore CS0219
        #pragma warning restore CS0168
    }
}
