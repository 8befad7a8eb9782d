/*
 * Application-wide general options whose starting values come from their Setting attributes. It
 * offers a Changed event with the same lock-free subscription loop used by the display settings.
 * CopyFrom copies every copyable setting through the base class and then raises Changed.
 * GetDefaults is simply a new instance, since the constructor has already applied the defaults.
 */
using System;
using System.Collections.Generic;
using MetaUI;
using Newtonsoft.Json;
using Seldevel.Common;
using Remoting;
using System.Threading;

namespace Seldevel.Settings
{
    public class GeneralSettings : SettingsBase
    {
        /// <summary>
        /// The constructor sets this int from the attribute, so a new instance holds 5.
        /// </summary>
        [Setting(5, platform: ProductOS.NotSpecified, canCopy: true)]
        public int ShowWelcomeScreen { get; set; }

		/// <summary>
		/// A bare Setting attribute has a null default; reflection turns null into false for this
		/// bool.
		/// </summary>
		[Setting]
        public bool IconInToolTray { get; set; }

        [Setting]
        public bool LoadLastSessionOnOpen { get; set; }

        [Setting(true, platform: ProductOS.NotSpecified, canCopy: true)]
        public bool ShowRoundTripTimeRow { get; set; }

        [Setting]
        public bool MinimizeWhenWindowClosed { get; set; }

		[Setting]
        public bool IncludeSettingsNameInTargetDesc { get; set; }
		[Setting]
        public bool AutoShowFinalDestOnDefaultSummary { get; set; }
		[Setting]
        public bool AutoShowTimelineGraphsForTargetsOnSummary { get; set; }

        /// <summary>
        /// The named-argument form uses the parameterless constructor, so Platform stays
        /// NotSpecified and CanCopy stays true.
        /// </summary>
        [Setting(DefaultValue = false)]
        public bool ForceRunAsService { get; set; }
        
        [Setting(DefaultValue = false)]
        public bool ConnectionTesting { get; set; }

        /// <summary>
        /// A null default on a DateTime sets it to default(DateTime). Because the looked-up default
        /// stays null while the value is a boxed DateTime, the comparison in LoadJObject never
        /// matches, so this property is always written.
        /// </summary>
        [Setting(DefaultValue = null)]
        public DateTime HideMaintReminderTill { get; set; }

        /// <summary>
        /// This default of 70 is separate from the TimeGraphHeight in DisplaySettings, which
        /// defaults to 135.
        /// </summary>
        [Setting(DefaultValue = 70)]
        public int TimeGraphHeight { get; set; }

        /// <summary>
        /// Equivalent to calling the constructor, which applies every attribute default.
        /// </summary>
        public static GeneralSettings GetDefaults()
        {
            return new GeneralSettings();
        }
		
		/// <summary>
		/// Backing delegate for Changed; it is null when there are no subscribers.
		/// </summary>
		private GeneralSettingsChangedHandler ChangedHandler;
		
		public event GeneralSettingsChangedHandler Changed
        {
            // CompareExchange returns the value it found; if that differs from the snapshot,
            // another thread replaced the handler list, and the combine is redone from the newer
            // list.
            add
            {
                // Wrap in interlocked for thread safetyness
                GeneralSettingsChangedHandler handler1 = ChangedHandler;
                GeneralSettingsChangedHandler mine;
                do
                {
                    mine = handler1;
                    var myAssigned = (GeneralSettingsChangedHandler)Delegate.Combine(mine, value);
                    handler1 = Interlocked.CompareExchange
                        (ref ChangedHandler, myAssigned, mine);
                }
                // compare with mine so we keep trying until we reach the state where no other thread changes it
                while (handler1 != mine);
            }
            // Delegate.Remove yields null once the last handler is gone, and BroadcastChange
            // treats null as having no subscribers.
            remove
            {
                // Wrap in interlocked for thread safetyness
                GeneralSettingsChangedHandler handler = ChangedHandler;
                GeneralSettingsChangedHandler mine;
                do
                {
                    mine = handler;
                    var myAssigned = (GeneralSettingsChangedHandler)Delegate.Remove(mine, value);
                    handler = Interlocked.CompareExchange
                        (ref ChangedHandler, myAssigned, mine);
                }
                // compare with mine so we keep trying until we reach the state where no other thread changes it
                while (handler != mine);
            }
        }
		
		public void BroadcastChange()
        {
			if(ChangedHandler == null)
				return;
			ChangedHandler(this);
        }

		/// <summary>
		/// The base call throws when the source is of another type, so no event is raised in that
		/// case.
		/// </summary>
		public override void CopyFrom(SettingsBase copyFrom)
		{
			base.CopyFrom(copyFrom);
			
			BroadcastChange();
		}
    }
}
