/*
 * Graph and display options for one configuration. The two latency thresholds are not stored here;
 * they are forwarded to the shared block of the owning configuration. CopyFrom copies the copyable
 * settings and then takes over the source's owning configuration. On an instance's first CopyFrom
 * it also copies FocusPeriod, which is otherwise excluded from copying. Every CopyFrom then raises
 * Changed. Changed is subscribed and unsubscribed with a lock-free compare-and-swap loop on one
 * delegate field.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.Controller;
using Remoting;
using MetaUI;
using System.Threading;

namespace Seldevel.Settings
{
    public class DisplaySettings : SettingsBase
    {
        /// <summary>
        /// Marked MetaSettingIgnore and carries no Setting attribute, so it is neither serialized
        /// nor copied by the base CopyFrom; the latency properties below depend on it being
        /// non-null.
        /// </summary>
        [MetaSettingIgnore]
        public BaseConfiguration BaseConfiguration { get; set; }

        [Setting(true, platform: ProductOS.NotSpecified, canCopy: true)]
        public bool DrawLineToShowMinMaxRange { get; set; }

        [Setting(true, platform: ProductOS.NotSpecified, canCopy: true)]
        public bool ShowJitterGraphs { get; set; }
        [Setting(30, platform: ProductOS.NotSpecified, canCopy: true)]
        public int JitterGraphHeight { get; set; }
        [Setting(90, platform: ProductOS.NotSpecified, canCopy: true)]
        public int JitterHideHeight { get; set; }
        [Setting(60, platform: ProductOS.NotSpecified, canCopy: true)]
        public int ScaleJitterMS { get; set; }
        [Setting(35, platform: ProductOS.NotSpecified, canCopy: true)]
        public int JitterGraphTargetLine { get; set; }
        [Setting(-2, platform: ProductOS.NotSpecified, canCopy: true)]
        public int ScaleSampleTimesMS { get; set; }

        [Setting(135, platform: ProductOS.NotSpecified, canCopy: true)]
        public int TimeGraphHeight { get; set; }
        [Setting(true, platform: ProductOS.NotSpecified, canCopy: true)]
        public bool ShowLatencyLines { get; set; }
        [Setting(true, platform: ProductOS.NotSpecified, canCopy: true)]
        public bool ShowLatencyRanges { get; set; }

		/// <summary>
		/// Parsed by the TimeSpan branch of SettingAttribute into a default of ten minutes;
		/// FocusPeriod below defaults to one minute.
		/// </summary>
		[Setting(typeof(TimeSpan), "0:00:10:00.0")]
		public TimeSpan GraphPeriod { get; set; }
		/// <summary>
		/// Because CanCopy is false, the base CopyFrom skips this property, and only the first
		/// CopyFrom on an instance copies it.
		/// </summary>
		[Setting(typeof(TimeSpan), "0:00:01:00.0", CanCopy = false)]
		public TimeSpan FocusPeriod { get; set; }

        [Setting(true, platform: ProductOS.NotSpecified, canCopy: true)]
        public bool GraphPacketLoss { get; set; }
        [Setting(30, platform: ProductOS.NotSpecified, canCopy: true)]
        public int LostPacketPc { get; set; }

        /// <summary>
        /// Each access goes through BaseConfiguration.Shared, whose getter creates the shared block
        /// if it is missing, so the value lives with the configuration and not with these display
        /// settings.
        /// </summary>
        [MetaSettingIgnore]
        public int LatencyLevelWarn { get { return BaseConfiguration.Shared.LatencyLevelWarn; } set { BaseConfiguration.Shared.LatencyLevelWarn = value; } }
        [MetaSettingIgnore]
        public int LatencyLevelCritical { get { return BaseConfiguration.Shared.LatencyLevelCritical; } set { BaseConfiguration.Shared.LatencyLevelCritical = value; } }

        /// <summary>
        /// Gives the defaults a standalone BaseConfiguration, so the latency thresholds read that
        /// configuration's own shared block, which starts at 100 and 200.
        /// </summary>
        public static DisplaySettings GetDefaults()
        {
            return new DisplaySettings(new BaseConfiguration());
        }

        /// <summary>
        /// The SettingsBase constructor has already applied the attribute defaults before this body
        /// runs. TargetNames has no Setting attribute, so it is neither serialized nor copied.
        /// </summary>
        public DisplaySettings(BaseConfiguration BaseSettings)
        {
            BaseConfiguration = BaseSettings;
            TargetNames = new List<string>();
        }
        public List<string> TargetNames { get; set; }

        /// <summary>
        /// Backing delegate for Changed; it is null when there are no subscribers.
        /// </summary>
        private DisplaySettingsChangedHandler ChangedHandler;

        public event DisplaySettingsChangedHandler Changed
        {
            // The loop takes a snapshot of the field and builds the combined delegate.
            // CompareExchange stores that delegate only if the field still equals the snapshot,
            // and it returns the value it found. A mismatch means another thread changed the field
            // in between, so the loop retries from that newer value.
            add
            {
                // Wrap in interlocked for thread safetyness
                DisplaySettingsChangedHandler handler1 = ChangedHandler;
                DisplaySettingsChangedHandler mine;
                do
                {
                    mine = handler1;
                    var myAssigned = (DisplaySettingsChangedHandler)Delegate.Combine(mine, value);
                    handler1 = Interlocked.CompareExchange
                        (ref ChangedHandler, myAssigned, mine);
                }
                // compare with mine so we keep trying until we reach the state where no other thread changes it
                while (handler1 != mine);
            }
            remove
            {
                // Wrap in interlocked for thread safetyness
                DisplaySettingsChangedHandler handler = ChangedHandler;
                DisplaySettingsChangedHandler mine;
                do
                {
                    mine = handler;
                    // Delegate.Remove returns null when the last handler is removed, and it leaves
                    // the list unchanged when the handler was never added.
                    var myAssigned = (DisplaySettingsChangedHandler)Delegate.Remove(mine, value);
                    handler = Interlocked.CompareExchange
                        (ref ChangedHandler, myAssigned, mine);
                }
                // compare with mine so we keep trying until we reach the state where no other thread changes it
                while (handler != mine);
            }
        }

        /// <summary>
        /// Called from CopyFrom; subscribers receive this instance after all values have been
        /// copied.
        /// </summary>
        public void BroadcastChange()
        {
			if(ChangedHandler == null)
				return;
			ChangedHandler(this);
        }

        /// <summary>
        /// Per-instance flag, so each new DisplaySettings copies FocusPeriod exactly once.
        /// </summary>
        bool _firstCopy = true;

		public override void CopyFrom(SettingsBase copyFrom)
		{
			base.CopyFrom(copyFrom);

			if (_firstCopy)
			{
                // special case for 1st copy to always be in sync (ie when options dialog is first launched & child dialogs copy from options dialog) 
                DisplaySettings other = copyFrom as DisplaySettings;
                // The base CopyFrom has already thrown if the types differ, so the cast here
                // yields a DisplaySettings.
                FocusPeriod = other.FocusPeriod;
                _firstCopy = false;
			}

            DisplaySettings currentOption = copyFrom as DisplaySettings;
            // Taking the source's configuration makes the latency properties read and write the
            // source's shared block from now on; a failed cast keeps the current one.
            BaseConfiguration = currentOption == null ? BaseConfiguration : currentOption.BaseConfiguration;
			
			BroadcastChange();
		}
    }
}
