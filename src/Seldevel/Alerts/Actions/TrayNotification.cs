/*
 * An alert action that reacts to alert state changes by turning a tray icon red and popping up a
 * message rendered from a template, then turning the icon back when the state changes the other
 * way or the action stops. The tray work is done through the two delegates PerformTrayIconChange
 * and PerformTrayNotification. The host must assign these before any action, test or stop runs,
 * because they are invoked without a null check.
 */
using CoreLib;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class TrayNotification : AlertAction
    {
        /// <summary>
        /// Set when this action turned the icon red and cleared when it turned it back, so
        /// PerformStop restores the icon only if it was left red.
        /// </summary>
        private bool _hasRegisteredRedIcon;

        public TrayNotification()
        {
            StateTrigger = ConditionStateTrigger.AlwaysNotifyAction;
        }

        public override string TypeID => "DAA1BAB9-785F-4E71-AA10-87C6AEBF8AB6";
        public override string TypeName => "Tray Notification";
        public override bool ClientSide => true;

        [Setting("true")]
        public bool ChangeIconRed { get; set; }

        [Setting("true")]
        public bool ShouldPopupMessage { get; set; }

        [Setting("Alert on {{Host.PreferredName}}")]
        public string PopupMessageTemplate { get; set; }

        public delegate void PerformTrayIconChangeDelegate(bool makeRed);

        public delegate void PerformTrayNotificationDelegate(string title, string message, bool showRedIcon);

        [MetaUI.MetaSettingIgnore]
        public PerformTrayNotificationDelegate PerformTrayNotification { get; set; }

        [MetaUI.MetaSettingIgnore]
        public PerformTrayIconChangeDelegate PerformTrayIconChange { get; set; }

        public override void PerformAction(StubScope state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // Only changed states act: idToken with a change turns the icon red and may show a
            // popup, and logMap with a change restores the icon. Calls with didChange false do
            // nothing.
            if (state == StubScope.idToken && didChange)
            {
                if (ChangeIconRed)
                {
                    _hasRegisteredRedIcon = true;
                    PerformTrayIconChange(true);
                }
                if (ShouldPopupMessage)
                {
                    var alertMessage = CreateAlertMessage();

                    var messageTitle = $"Observation on {Alert.Name}";
                    // The title carries the alert's name and the body comes from
                    // PopupMessageTemplate. The red-icon flag passed along follows the
                    // ChangeIconRed setting.
                    SendTrayNotification(messageTitle, alertMessage, ChangeIconRed);
                }
            }
            else if (state == StubScope.logMap && didChange)
            {
                if (ChangeIconRed)
                {
                    _hasRegisteredRedIcon = false;
                    PerformTrayIconChange(false);
                }
            }
        }

        private void SendTrayNotification(string title, string message, bool showRedIcon)
        {
            PerformTrayNotification(title, message, showRedIcon);
        }

        private string CreateAlertMessage()
        {
            return RenderTemplate(PopupMessageTemplate);
        }

        /// <summary>
        /// Sends a sample notification. It shows the rendered template if popups are enabled,
        /// otherwise fixed text chosen by ChangeIconRed, and it always returns null.
        /// </summary>
        public override string PerformTestAlert()
        {
            var title = "Your Alert";
            var message = "Tray alert works!";
            if (ShouldPopupMessage)
            {
                message = CreateAlertMessage();
            }
            else if (ChangeIconRed)
            {
                message = "The tray icon should be red!";
            }
            SendTrayNotification(title, message, ChangeIconRed);
            return null;
        }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
            if (_hasRegisteredRedIcon)
            {
                PerformTrayIconChange(false);
            }
        }

        public override void StubPerformAction(StubScope state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // Stub runs only record a description and never touch the tray.
            LastPerformResultDescription = "Cancelling host stub testing. Did not perform tray notification.";
        }
    }
}
