/*
 * Two client roles, Magneto and Sentinel, each have a flag defaulting to false and a config
 * protocol URL defaulting to empty; this class does not tie a flag to its URL.
 */
using Seldevel.Common;

namespace Seldevel.Settings.Server
{
	public class CloudServerSettings : SettingsBase
	{
		[Setting(defaultValue: "false", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public bool IsMagnetoClient { get; set; }

		[Setting(defaultValue: "", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public string MagnetoConfigProtocolUrl { get; set; }

		[Setting(defaultValue: "false", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public bool IsSentinelClient { get; set; }

		[Setting(defaultValue: "", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public string SentinelConfigProtocolUrl { get; set; }
	}
}
