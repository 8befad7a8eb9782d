/*
 * Implements IPacketGeneratorSettings directly, without SettingsBase, and adds no members or
 * constructor logic.
 */
namespace CoreLib
{
    public class ViewType : Seldevel.PacketGenerator.IPacketGeneratorSettings
    {
        #pragma warning disable CS0168
        #pragma warning disable CS0219
        public ViewType ()
        {
        }
        #pragma warning restore CS0219
        #pragma warning restore CS0168
    }
}
