/*
 * Defines a named configuration that owns a shared settings block, and that shared block, which
 * holds a description and two latency thresholds. The base constructor sets every Setting-marked
 * property from its attribute, so a new configuration is named "Default Settings" and starts with
 * a warning threshold of 100 and a critical threshold of 200. The Shared getter creates the shared
 * block the first time it is read. The Shared setter stores only a SharedConfiguration and
 * replaces any other value, including null, with a new block.
 */
using MetaUI;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;
using MagHub;

namespace Seldevel.Settings
{
	[ConstructClass(ConstructType.Descendants)]
	public class BaseConfiguration : SettingsBase, IBaseConfiguration
	{
		/// <summary>
		/// Subclass constructors assign this field directly, bypassing the setter; a null value
		/// here is filled in on the next read of Shared.
		/// </summary>
		protected SharedConfiguration _shared;
		
		public BaseConfiguration ()
		{
		}

        [Setting("Default Settings", platform: ProductOS.NotSpecified, canCopy: true)]
		public string Name { get; set; }
		
        [Setting]
		public string ID { get; set; }

        public virtual ISharedSettings Shared
        {
            get
            {
                return _shared ?? (_shared = new SharedConfiguration());
            }
            set
            {
                // The `as` cast yields null for any ISharedSettings that is not a
                // SharedConfiguration, so such values are dropped and a fresh block takes their
                // place.
                _shared = value as SharedConfiguration;
                if (_shared == null)
                {
                    _shared = new SharedConfiguration();
                }
            }
        }
	}

    [ConstructClass(ConstructType.Direct)]
    public class SharedConfiguration : SettingsBase, ISharedSettings
    {
        public SharedConfiguration()
        {
        }

        [Setting]
        public string Description { get; set; }

        [Setting(100, platform: ProductOS.NotSpecified, canCopy: true)] // these are shared options because it makes sense for the icon to change when looking at eg an active or archived test
        public int LatencyLevelWarn { get; set; }
        [Setting(200, platform: ProductOS.NotSpecified, canCopy: true)]
        public int LatencyLevelCritical { get; set; }
    }
}
