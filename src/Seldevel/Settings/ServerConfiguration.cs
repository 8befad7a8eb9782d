/*
 * Server-side configuration that adds collector engine settings. It re-exposes Shared with a
 * Setting attribute, so here the shared block is serialized and copied along with the
 * configuration.
 */
using MetaUI;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;
using MagHub;

namespace Seldevel.Settings
{
    [ConstructClass(ConstructType.SelfAndChildren)]
    public class ServerConfiguration : BaseConfiguration
	{
		public ServerConfiguration()
		{
			Engine = new CollectorSettings();
            // The base constructor has already set Shared from its null attribute default, and the
            // setter turned that null into a new block; this line replaces that block once more.
            _shared = new SharedConfiguration();
		}

		[Setting]
        public CollectorSettings Engine { get; set; }

        [Setting]
        public override ISharedSettings Shared
        {
            get
            {
                // Delegates to the base getter and setter, so the lazy creation and the
                // SharedConfiguration-only rule still apply.
                return base.Shared;
            }
            set
            {
                base.Shared = value;
            }
        }
    }
}
