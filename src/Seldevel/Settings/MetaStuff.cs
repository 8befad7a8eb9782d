/*
 * Four text properties behind IMetaStuff. When a Setting property holds one, SettingsBase writes
 * it whole with JObject.FromObject instead of walking its properties.
 */
using MetaUI;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;
using MagHub;

namespace Seldevel.Settings
{
    [ConstructClass(ConstructType.Direct)]
    public class MetaStuff : IMetaStuff
    {
        public MetaStuff()
        {
        }

        public string Traits { get; set; }
        public string Reference { get; set; }
        public string Settings { get; set; }
        public string Template { get; set; }
    }
}
