/*
 * Dynamic DNS settings: an integer update mode defaulting to 1 and a refresh interval in minutes
 * defaulting to 5.
 */
using Seldevel.Common;

namespace Seldevel.Settings.Server
{
	public class DynamicDnsSettings : SettingsBase
	{
		[Setting(defaultValue: "1", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public int UpdateMode { get; set; }

		[Setting(defaultValue: "5", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public double RefreshIntervalMinutes { get; set; }
	}
}
