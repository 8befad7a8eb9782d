using System;
using System.IO;
using System.Linq;
using HandlebarsDotNet;
using MetaUI;
using CoreLib;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Base of the alert actions. The [Setting] properties of a subclass are its configuration:
    /// GetConfig stores them as ConfigData, AlertSystem fills them back before Init.
    /// </summary>
    public abstract class AlertAction : SettingsBase
    {
        /// <summary>
        /// Templates use {{Path.To.Value}}, {{#if}} and {{#each}}; values are written unescaped.
        /// </summary>
        private static readonly IHandlebars templateCompiler = Handlebars.Create(new HandlebarsConfiguration { NoEscape = true });

        public event Action<Exception> ContextException;

        public abstract string TypeID { get; }

        public abstract string TypeName { get; }

        [MetaSettingIgnore]
        public string ActionType => TypeID;

        /// <summary>
        /// Client-side actions are performed by the client; the server only calls StubPerformAction.
        /// </summary>
        [MetaSettingIgnore]
        public virtual bool ClientSide => false;

        [MetaSettingIgnore]
        public int ConfigID { get; set; }

        [MetaSettingIgnore]
        public string Name { get; set; } = string.Empty;

        [MetaSettingIgnore]
        public ConditionStateTrigger StateTrigger { get; set; } = ConditionStateTrigger.WhenAlertConditionsStart;

        [MetaSettingIgnore]
        public Alert Alert { get; set; }

        [MetaSettingIgnore]
        public string LastPerformResultDescription { get; protected set; }

        private StreamLoader pingServer;
        private IAlertSystem alertSystem;

        /// <summary>
        /// An action built by AlertSystem.CreateNewAlert has no Init: it reaches the alert system
        /// through its Alert.
        /// </summary>
        protected StreamLoader PingServer => pingServer ?? (AlertSystem as AlertSystem)?.PingServer;

        protected ILicenseService LicenseService { get; private set; }

        protected IAlertSystem AlertSystem => alertSystem ?? Alert?.alertSystem;

        protected ComponentConverter Collector { get; private set; }

        protected SymbolEditor Host { get; private set; }

        public void Init(StreamLoader pingServer, ILicenseService licenseService, AlertSystem alertSystem, Alert alert, AlertActionConfig config, ComponentConverter collector, SymbolEditor host)
        {
            this.pingServer = pingServer;
            LicenseService = licenseService;
            this.alertSystem = alertSystem;
            Alert = alert;
            ConfigID = config.ID;
            Name = config.Name;
            if (config.StateTrigger != null)
                StateTrigger = config.StateTrigger;
            Collector = collector;
            Host = host;
        }

        public AlertActionConfig GetConfig()
        {
            return new AlertActionConfig
            {
                ID = ConfigID,
                Name = Name ?? string.Empty,
                ActionType = ActionType,
                StateTrigger = StateTrigger,
                ConfigData = SerializeAsJObject(),
            };
        }

        public void Start()
        {
            PerformStart();
        }

        public void Stop()
        {
            PerformStop();
        }

        protected abstract void PerformStart();

        protected abstract void PerformStop();

        public abstract void PerformAction(StubScope state, bool didChange, ITraceEventArgs traceEventArgs);

        /// <summary>
        /// Called instead of PerformAction for a client-side action.
        /// </summary>
        public virtual void StubPerformAction(StubScope state, bool didChange, ITraceEventArgs traceEventArgs)
        {
        }

        /// <summary>
        /// Runs the action once against the given collector and host; the result text goes back to
        /// the user.
        /// </summary>
        public string TestAlert(Alert alert, ComponentConverter collector, IHost host)
        {
            Alert = alert;
            Collector = collector;
            Host = (SymbolEditor)host;
            return PerformTestAlert();
        }

        public abstract string PerformTestAlert();

        /// <summary>
        /// Reports an error of the running action: in the alert's event log and to ContextException.
        /// </summary>
        protected void TriggerContextException(Exception ex)
        {
            Alert?.WriteToAlertEventLog(this, ex.Message);
            ContextException?.Invoke(ex);
        }

        public AlertTemplateDataSource CreateDefaultTemplateDataSource()
        {
            return new AlertTemplateDataSource
            {
                AlertAction = this,
                Collector = Collector,
                Host = Host,
                AlertName = Alert?.Name,
            };
        }

        protected string RenderTemplate(string template)
        {
            return RenderTemplate(template, CreateDefaultTemplateDataSource());
        }

        protected string RenderTemplate(string template, object dataSource)
        {
            return templateCompiler.Compile(template ?? string.Empty)(dataSource);
        }

        /// <summary>
        /// Renders each path part on its own and replaces characters a file name cannot hold, so a
        /// rendered value cannot add folders. An empty result takes defaultFileName.
        /// </summary>
        protected string RenderTemplateFilePath(string pathTemplate, AlertTemplateDataSource dataSource, string defaultFileName)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var parts = (pathTemplate ?? string.Empty).Split(Path.DirectorySeparatorChar)
                .Select(part => new string(RenderTemplate(part, dataSource).Select(c => invalid.Contains(c) ? '_' : c).ToArray()));
            var path = string.Join(Path.DirectorySeparatorChar.ToString(), parts);
            return string.IsNullOrEmpty(path) ? defaultFileName : path;
        }
    }
}
