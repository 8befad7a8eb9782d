using System;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.Alerts.Actions;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.ResponseActions
{
    /// <summary>
    /// Sends an e-mail through the server's e-mail settings when the alert fires. Firings are
    /// collected and sent by SendEmail, at most one message every Interval seconds.
    /// </summary>
    public class EmailAlertAction : AlertAction
    {
        private SendEmail sender;

        public EmailAlertAction() { }

        public override string TypeID => "email_alert";
        public override string TypeName => "Send Email";

        /// <summary>
        /// Recipients, separated by ';' or ','.
        /// </summary>
        [Setting()]
        public string To { get; set; }

        [Setting("Alert {{AlertName}} on {{Host.PreferredName}}")]
        public string Subject { get; set; }

        [Setting("Alert {{AlertName}} on {{Host.FullDisplayName}} at {{Now}}\n\n{{HistoryData}}")]
        public string Body { get; set; }

        [Setting(60)]
        public int Interval { get; set; }

        protected override void PerformStart()
        {
            sender = new SendEmail(this);
            sender.Start();
        }

        protected override void PerformStop()
        {
            sender?.Stop();
        }

        public override void PerformAction(StubScope state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            LastPerformResultDescription = $"Email to {To}";
            sender.Trigger();
        }

        /// <summary>
        /// Sends one message at once; the innermost error message is the result.
        /// </summary>
        public override string PerformTestAlert()
        {
            try
            {
                Task.Run(Send).GetAwaiter().GetResult();
                return null;
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                return ex.Message;
            }
        }

        /// <summary>
        /// The text part is rendered with plain history data, the HTML part with history tables.
        /// </summary>
        internal Task Send()
        {
            var textSource = EmailAlertTemplateDataSource.Create(CreateDefaultTemplateDataSource(), Alert.Condition.GetConfig());
            textSource.IsHtml = false;
            var htmlSource = EmailAlertTemplateDataSource.Create(CreateDefaultTemplateDataSource(), Alert.Condition.GetConfig());
            return SmtpUtil.SendEmail(AlertSystem.EmailSettings, To ?? string.Empty, RenderTemplate(Subject, textSource),
                RenderTemplate(Body, textSource), RenderTemplate(Body, htmlSource));
        }

        internal void ReportError(Exception ex)
        {
            TriggerContextException(ex);
        }
    }
}
