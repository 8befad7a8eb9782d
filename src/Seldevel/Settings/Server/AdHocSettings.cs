/*
 * Ad-hoc session settings: two flags defaulting to true and a minutes threshold defaulting to 5,
 * each default written as text in its Setting attribute.
 */
using Seldevel.Common;

namespace Seldevel.Settings.Server
{
	public class AdHocSettings : SettingsBase
	{
		[Setting(defaultValue: "true", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public bool StartNewSessionsAdHocMode { get; set; }
		
		[Setting(defaultValue: "true", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public bool PersistAdHocsOverTime { get; set; }

		[Setting(defaultValue: "5", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public double PersistTimeThresholdMinutes { get; set; }
	}
}
