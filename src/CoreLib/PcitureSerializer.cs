/*
 * Settings type for a packet generator that adds nothing to SettingsBase.
 */
namespace CoreLib
{
    public class PcitureSerializer : Seldevel.Settings.SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings
    {
        public PcitureSerializer ()
        {
        }
    }
}
