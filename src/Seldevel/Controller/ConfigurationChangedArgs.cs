/*
 * Event data naming the collector, plus the configuration ID and name that changed. It holds only
 * settable strings and no logic.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class ConfigurationChangedArgs : IConfigurationChangedArgs
	{
		public ConfigurationChangedArgs ()
		{
		}

		#region IConfigurationChangedArgs implementation

		public string CollectorID { get; set; }

		public string ConfigurationID { get; set; }

		public string ConfigurationName { get; set; }

		#endregion
	}
}
