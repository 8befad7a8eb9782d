using System;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.Alerts.ResponseActions;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// The e-mail of one running EmailAlertAction. The shared ActionSettings loop calls
    /// SendEmailAsync about every 500 ms; a message goes out when the action has fired since the
    /// last one and Interval seconds have passed.
    /// </summary>
    public class SendEmail
    {
        private static readonly ActionSettings actionLoop = new ActionSettings();

        private readonly EmailAlertAction action;
        private DateTime lastSent = DateTime.MinValue;
        private int triggered;

        public SendEmail(EmailAlertAction action)
        {
            this.action = action;
        }

        public void Start()
        {
            actionLoop.AllocateDirectory(this);
        }

        public void Stop()
        {
            actionLoop.PublishAssembly(this);
        }

        public void Trigger()
        {
            Interlocked.Exchange(ref triggered, 1);
        }

        public async Task SendEmailAsync()
        {
            if (DateTime.UtcNow - lastSent < TimeSpan.FromSeconds(action.Interval) || Interlocked.Exchange(ref triggered, 0) == 0)
                return;

            lastSent = DateTime.UtcNow;
            try
            {
                await action.Send();
            }
            catch (Exception ex)
            {
                action.ReportError(ex);
            }
        }

        public class TemplateVariableNode
        {
        }
    }
}
