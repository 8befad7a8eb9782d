using System;
using MetaUI;
using CoreLib;
using Seldevel.Settings;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Base of the alert conditions. Each sample of the watched host goes to NewSample, which sets
    /// CurrentConditionState (idToken failing, logMap passing, currentFilter before the first
    /// sample); Alert compares the state before and after to fire its actions.
    /// </summary>
    public abstract class AlertCondition : SettingsBase
    {
        public abstract string TypeID { get; }

        public abstract string TypeName { get; }

        [MetaSettingIgnore]
        public int ConfigID { get; set; }

        [MetaSettingIgnore]
        public string Name { get; set; } = string.Empty;

        [MetaSettingIgnore]
        public Alert Alert { get; set; }

        [MetaSettingIgnore]
        public StubScope CurrentConditionState { get; set; }

        protected ComponentConverter Collector { get; private set; }

        protected SymbolEditor Host { get; private set; }

        public void Init(Alert alert, AlertConditionConfig config, ComponentConverter collector, SymbolEditor host)
        {
            Alert = alert;
            ConfigID = config.ID;
            Name = config.Name;
            Collector = collector;
            Host = host;
        }

        public AlertConditionConfig GetConfig()
        {
            return new AlertConditionConfig
            {
                ID = ConfigID,
                Name = Name ?? string.Empty,
                ConditionType = TypeID,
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

        /// <summary>
        /// A condition without sample handling keeps its state.
        /// </summary>
        public virtual void NewSample(float sample, DateTime timeStamp)
        {
        }
    }
}
