/*
 * Client-side configuration that adds display settings bound to itself, so the display's latency
 * thresholds read and write this configuration's shared block.
 */
using MetaUI;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;
using MagHub;

namespace Seldevel.Settings
{
	public class ClientConfiguration : BaseConfiguration
	{
	    public ClientConfiguration() : this(new SharedConfiguration())
		{
		}

        /// <summary>
        /// The shared block is stored without the setter's check; passing null leaves the field
        /// empty until Shared is next read, which then creates a block.
        /// </summary>
        public ClientConfiguration(SharedConfiguration shared)
		{
            _shared = shared;
            DisplaySettings = new DisplaySettings(this);
		}

		[Setting]
		public DisplaySettings DisplaySettings {get;set;}
	}
}
