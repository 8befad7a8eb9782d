using System.Dynamic;
using Seldevel.Settings;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// Settings for a script-driven packet generator, held as dynamic key-value pairs.
    /// </summary>
    public class JavascriptPacketGenSettings : SettingsBase, IPacketGeneratorSettings
    {
        public JavascriptPacketGenSettings() { }

        [Setting]
        public ExpandoObject Settings { get; set; }
    }
}
