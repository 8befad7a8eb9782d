/*
 * Connects one condition and a list of actions to the trace events of one host, and decides on
 * each sample which actions fire. Start sets the alert running: it starts the server-side actions
 * and the condition, flags the host as alerted and subscribes to the host's TraceHop events. Stop
 * undoes each of these steps. Each sample goes to the condition, and the condition state before
 * and after the sample is matched against every action's trigger. Errors raised while handling a
 * sample are either reported through the collector or rethrown. GetConfig and
 * GetComponentConfigBundle turn the live objects back into config records keyed by ID.
 */
using MetaUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;
using CoreLib;

namespace Seldevel.Alerts
{
	[MetaSettingOption(MemberInclusion.OptOut)]
	public class Alert
	{
		protected internal IAlertSystem alertSystem;
		private AlertCondition _alertCondition;
		/// <summary>
		/// Set in Start and kept so that Stop unsubscribes from the same event source.
		/// </summary>
		private StoreInfo hostEvents;

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Leaves Actions, Condition, Host and Collector null, so they must be assigned before
        /// Start, GetConfig or the lookup methods are called.
        /// </summary>
        public Alert() { }

        public Alert(AlertSystem _alertSystem)
        {
            Actions = new List<AlertAction>();
            this.alertSystem = _alertSystem;
        }

        public Alert(AlertSystem _alertSystem, AlertConfig alertConfig, ComponentConverter collector, SymbolEditor host, AlertCondition condition, List<AlertAction> actions)
		{
            this.alertSystem = _alertSystem;
            this.AlertID = alertConfig.ID;
            this.Name = alertConfig.Name;
			this.Collector = collector;
			this.Host = host;
			this.Condition = condition;
			this.Condition.Alert = this;
			this.Actions = actions;

			foreach (AlertAction action in actions)
				action.Alert = this;
		}

		public int AlertID { get; set; }

		/// <summary>
		/// The setter links the condition back to this alert, so the condition can reach its owner;
		/// assigning null only clears the field.
		/// </summary>
		public AlertCondition Condition
		{
			get { return _alertCondition; }
			set
			{
				_alertCondition = value;
				if (value != null)
					value.Alert = this;
			}
		}

		public List<AlertAction> Actions { get; set; }

		[MetaSettingIgnore]
		public SymbolEditor Host { get; private set; }

		[MetaSettingIgnore]
		public ComponentConverter Collector { get; private set; }

		public event StoreSet ClientAlertActionFired;

		public event StoreSet AlertActionFired;

		public event CommandLayout AlertLogEventAction;

		[MetaSettingIgnore]
		public bool Started { get; private set; }

		#region Methods

		/// <summary>
		/// Returns null when no action matches; if IDs are duplicated, the earliest action in the
		/// list wins.
		/// </summary>
		public AlertAction GetActionByID(int actionID)
		{
			return this.Actions.FirstOrDefault(a => a.ConfigID == actionID);
		}

		public int GetActionIndexByID(int actionID)
		{
			for (int i = 0; i < this.Actions.Count; i++)
			{
				if (this.Actions[i].ConfigID == actionID)
					return i;
			}
			return -1;
		}

		#endregion

		/// <summary>
		/// Adapts the interface-typed event argument by casting it to TreeNodeType before handling
		/// it.
		/// </summary>
		private void HostEvents_TraceHop(ITraceEventArgs args)
		{
			this.HostEvents_TraceHop((TreeNodeType)args);
		}

		private void HostEvents_TraceHop(TreeNodeType traceEventArgs)
		{
			try
			{
				// The state is read before the sample is applied so that a state change can be
				// detected.
				StubScope alertOldState = this.Condition.CurrentConditionState;
				this.Condition.NewSample(traceEventArgs.Latency, traceEventArgs.TraceDate);
				StubScope alertNewState = this.Condition.CurrentConditionState;

				bool conditionStateChanged = (alertNewState != alertOldState);

				// While the old state is still the default, the sample only primes the condition
				// and no action fires.
				if (alertOldState != default(StubScope))
				{
					foreach (AlertAction action in this.Actions)
					{
						bool fire = false;
						// Example: a change from logMap to idToken fires
						// EachTimeAlertConditionsFail, WhenAlertConditionsStart and
						// AlwaysNotifyAction, but not the Pass or End triggers.
						if (action.StateTrigger == ConditionStateTrigger.EachTimeAlertConditionsFail && alertNewState == StubScope.idToken)
							fire = true;
						else if (action.StateTrigger == ConditionStateTrigger.EachTimeAlertConditionsPass && alertNewState == StubScope.logMap)
							fire = true;
						else if (action.StateTrigger == ConditionStateTrigger.WhenAlertConditionsStart && conditionStateChanged && alertNewState == StubScope.idToken)
							fire = true;
						else if (action.StateTrigger == ConditionStateTrigger.WhenAlertConditionsEnd && conditionStateChanged && alertNewState == StubScope.logMap)
							fire = true;
						else if (action.StateTrigger == ConditionStateTrigger.AlwaysNotifyAction)
							fire = true;

						if (fire)
						{
							// Client-side actions run only their stub on this side; the work is
							// handed to listeners through ClientAlertActionFired.
							if (action.ClientSide)
							{
								action.StubPerformAction(alertNewState, conditionStateChanged, traceEventArgs);
								// Raised only when a handler is attached.
								this.ClientAlertActionFired?.Invoke(this, action, this.Condition, alertNewState, conditionStateChanged, traceEventArgs);
							}
							else
							{
								action.PerformAction(alertNewState, conditionStateChanged, traceEventArgs);
							}

							// Raised for every fired action, client-side or not.
							this.AlertActionFired?.Invoke(this, action, this.Condition, alertNewState, conditionStateChanged, traceEventArgs);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Without a host or collector there is no way to report the error, so it
				// propagates to whoever raised TraceHop.
				if (Host == null || Collector == null)
					throw;

				// Rethrows when the collector does not accept the report.
				if (!Collector.ClearDevice(string.Concat(new string[] { "Alert ", Name, " caused an error while monitoring host ", Host.FullDisplayName, ": ", e.Message })))
					throw;
			}
		}

		/// <summary>
		/// Does nothing when no log handler is attached.
		/// </summary>
		public void WriteToAlertEventLog(AlertAction action, string message)
		{
			if (AlertLogEventAction == null)
				return;

			AlertLogEventAction(this, action, message);
		}

		/// <summary>
		/// Throws if the alert is already started. The host subscription comes last, so samples
		/// arrive only after the actions and the condition have started.
		/// </summary>
		public void Start()
		{
			if (Started)
				throw new Exception("Cannot start while started");

			this.Started = true;

			foreach (AlertAction action in this.Actions)
			{
				if (!action.ClientSide)
					action.Start();
			}

			this.Condition.Start();

			this.Collector.SetHostHasAlert(this.Host.HostID, true);
			hostEvents = (StoreInfo)Collector.GetHostEvents(this.Host.HostID);
			hostEvents.TraceHop += HostEvents_TraceHop;
		}

		/// <summary>
		/// Throws if the alert is not started. Only server-side actions are stopped, which mirrors
		/// Start.
		/// </summary>
		public void Stop()
		{
			if (!Started)
				throw new Exception("Cannot stop while stopped");

			this.Started = false;

            foreach (AlertAction action in this.Actions)
            {
                if (!action.ClientSide)
                    action.Stop();
            }

			this.Collector.SetHostHasAlert(this.Host.HostID, false);
			this.Condition.Stop();
			hostEvents.TraceHop -= HostEvents_TraceHop;
		}

        /// <summary>
        /// A null Name is stored as empty. Actions are recorded by ConfigID, in list order.
        /// </summary>
        public AlertConfig GetConfig()
        {
            AlertConfig alertDTO = new AlertConfig();
            alertDTO.ID = this.AlertID;
            alertDTO.Name = this.Name ?? string.Empty;
            alertDTO.ConditionID = this.Condition.ConfigID;
            alertDTO.ActionIDs.AddRange(this.Actions.Select(a => a.ConfigID));

            return alertDTO;
        }

        public AlertComponentConfigBundle GetComponentConfigBundle()
        {
            AlertComponentConfigBundle bundle = new AlertComponentConfigBundle();
            bundle.AlertConfig = this.GetConfig();
            bundle.ConditionConfig = this.Condition.GetConfig();
            bundle.ActionConfigs = this.Actions.Select(a => a.GetConfig()).ToList();

            return bundle;
        }
	}
}
