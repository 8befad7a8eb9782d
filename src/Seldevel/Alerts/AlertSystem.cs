/*
 * Keeps the server's alert configurations and the alerts running on monitored hosts, and builds
 * alerts from registered condition and action factories. The configuration and the running-alert
 * list are shared state guarded by one reader/writer lock, reached only through the
 * ReadConfigsLocked and ModifyConfigsLocked helpers. Collectors announced by the ping server are
 * wired so that each new host gets every alert bound to it created and started, whether bound
 * directly by session and host or through an IP mask binding. Client changes to hosts, masks,
 * alerts and actions are passed to _storage and mirrored in memory, and affected running alerts
 * are stopped and recreated. Fired alert actions are logged through _storage or raised as client
 * events.
 */
namespace Seldevel.Alerts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Remoting;
    using CoreLib;
    using MetaUI;
    using Settings.Server;
    using Seldevel.Controller;
    using Seldevel.Licensing;
    using Seldevel.Model;
    using Seldevel.Settings;
    using Controller;
    using Model.Impl;

    public class AlertSystem : RemotableService, IAlertSystem
    {
        /// <summary>
        /// Raised when a running alert fires an action that runs on the client; the argument
        /// carries the serialized action and whether the condition passed.
        /// </summary>
        public event QueueDictionary ClientAlertActionFired;
        /// <summary>
        /// Raised by TestAlert for client-side actions instead of running them on the server.
        /// </summary>
        public event FormSettings ClientAlertActionTested;

        /// <summary>
        /// Alerts created with start = true and not yet stopped; read and changed only under
        /// locker, through the helpers below.
        /// </summary>
        private readonly List<Alert> __runningAlerts = new List<Alert>();
        /// <summary>
        /// Guards both __configCollections and __runningAlerts. ReaderWriterLockSlim is created
        /// without recursion, so a delegate passed to any helper must not call another helper, or
        /// it throws LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
        /// <summary>
        /// In-memory mirror of the stored configuration, loaded once in the constructor.
        /// </summary>
        private AlertConfigCollections __configCollections;

        public int GetAlertConfigCount()
        {
            // The count is taken under the read lock, so it matches the state at the moment of the
            // call only.
            return ReadConfigsLocked(config => config.AlertConfigs.Count);
        }

        /// <summary>
        /// Runs modifyFunc on the configuration under the write lock, releasing it in finally even
        /// if the delegate throws. Each helper call is its own lock section, so a read followed by
        /// a modify elsewhere in this class is not one atomic step.
        /// </summary>
        public void ModifyConfigsLocked(Action<AlertConfigCollections> modifyFunc)
        {
            locker.EnterWriteLock();
            try
            {
                modifyFunc(__configCollections);
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
        /// <summary>
        /// Same as the public overload, but also hands over the running-alert list, for callers
        /// that add or remove running alerts.
        /// </summary>
        private void ModifyConfigsLocked(Action<AlertConfigCollections, List<Alert>> modifyFunc)
        {
            locker.EnterWriteLock();
            try
            {
                modifyFunc(__configCollections, __runningAlerts);
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
        /// <summary>
        /// Runs readFunc under the read lock with both shared collections. Callers return copies
        /// (ToList) so that the query is enumerated while the lock is held, not later when a lazy
        /// result is consumed.
        /// </summary>
        private T ReadConfigsLocked<T>(Func<AlertConfigCollections, List<Alert>, T> readFunc = null)
        {
            locker.EnterReadLock();
            try
            {
                return readFunc(__configCollections, __runningAlerts);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }
        /// <summary>
        /// Configuration-only variant of the read helper.
        /// </summary>
        private T ReadConfigsLocked<T>(Func<AlertConfigCollections, T> readFunc)
        {
            locker.EnterReadLock();
            try
            {
                return readFunc(__configCollections);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Raised with errors from actions, alert loading and alert tests.
        /// </summary>
        public event Action<Exception> ContextException;

        public StreamLoader PingServer
        {
            get { return _pingServer; }
        }

        private StreamLoader _pingServer;

        public ILicenseService LicenseService { get; private set; }

        public SolutionFactory ConfigStorage
        {
            get { return _storage; }
        }
        private SolutionFactory _storage;

        /// <summary>
        /// Set by FinishAlert while a new alert is saved; while it is true, CreateAlertFromConfig
        /// starts new conditions in the passed state.
        /// </summary>
        private bool _addingNewAlertFlag;

        /// <summary>
        /// Action types keyed by type ID, used by ConstructAlertAction and CreateNewAlert. This
        /// class never adds to it; entries come in through the AlertActions property.
        /// </summary>
        private readonly Dictionary<string, AlertActionType> _alertActionFactories =
            new Dictionary<string, AlertActionType>();

        public Dictionary<string, AlertActionType> AlertActions
        {
            get { return _alertActionFactories; }
        }

        /// <summary>
        /// Condition types keyed by type ID, added by RegisterConditionFactory.
        /// </summary>
        private readonly Dictionary<string, AlertConditionType> _alertConditionFactories =
            new Dictionary<string, AlertConditionType>();

        public Dictionary<string, AlertConditionType> AlertConditions
        {
            get { return _alertConditionFactories; }
        }

        /// <summary>
        /// Returns the key of the first registered condition type; First throws
        /// InvalidOperationException when none is registered.
        /// </summary>
        public string DefaultAlertConditionType
        {
            get
            {
                return AlertConditions.First().Key;
            }
        }

        /// <summary>
        /// With no storage, or when FindConfig returns null, the system starts with an empty
        /// configuration. pingServer is dereferenced here, so it must not be null; its
        /// ToggleDeployment event is how collectors reach PingServer_CollectorCreated.
        /// </summary>
        public AlertSystem(SolutionFactory storage, StreamLoader pingServer, ILicenseService licenseService, IServerTransport transport)
            : base(transport, "AlertSystem", true)
        {
            this.LicenseService = licenseService;
            this._storage = storage;
            __configCollections = _storage?.FindConfig() ?? new AlertConfigCollections();
            this._pingServer = pingServer;
            pingServer.ToggleDeployment += this.PingServer_CollectorCreated;
        }

        /// <summary>
        /// Read from the ping server's current server settings on each access.
        /// </summary>
        public EmailSettings EmailSettings
        {
            get
            {
                return this._pingServer.SettingStorage.GetServerSettings().EmailSettings;
            }
        }

        public ConditionStateTrigger[] ConditionStateTriggers
        {
            get
            {
                return ConditionStateTrigger.Triggers();
            }
        }

        /// <summary>
        /// Registers a condition type whose constructor is new T(). Dictionary.Add throws
        /// ArgumentException when typeID is already registered.
        /// </summary>
        public void RegisterConditionFactory<T>(string typeID, string Name)
            where T : AlertCondition, new()
        {
            var type = new AlertConditionType
            {
                ID = typeID,
                Name = Name,
                Constructor = () => new T()
            };

            _alertConditionFactories.Add(typeID, type);
        }

        /// <summary>
        /// Writes the posted values into the current EmailSettings object, then passes the server
        /// settings to SaveServerSettings to persist them.
        /// </summary>
        public void SaveEmailSettings(MetaSettings emailMetaSettings)
        {
            emailMetaSettings.Save(this.EmailSettings);

            this._pingServer.SettingStorage.SaveServerSettings(
                    this._pingServer.SettingStorage.GetServerSettings()
                );
        }

        /// <summary>
        /// Sends a test mail with settings built only from the posted values, leaving the stored
        /// settings untouched. Returns null on success, or the error message.
        /// </summary>
        public string TestEmailSettings(MetaSettings emailMetaSettings, string testRecipient)
        {
            EmailSettings tempEmailSettings = new EmailSettings();
            emailMetaSettings.Save(tempEmailSettings);

            try
            {
                // Task.Run(...).Wait() blocks until the send finishes, and Wait wraps any failure
                // in an AggregateException.
                Task.Run(async () =>
                {
                    await SmtpUtil.SendEmail(tempEmailSettings, testRecipient, "Dalsario Pingone Email Settings Test", 
                                             "Dalsario Pingone Email Settings Test - OK.");
                }).Wait();
            }
            catch (Exception e)
            {
                // Walks down to the innermost exception, so the caller gets the SMTP error text
                // rather than the AggregateException wrapper message.
                while (e.InnerException != null)
                    e = e.InnerException;
                return e.Message;
            }

            return null;
        }

        /// <summary>
        /// Handler for the ping server's ToggleDeployment event. It subscribes to the collector's
        /// status changes and to DisconnectImage, which hands over each host the collector creates.
        /// </summary>
        private void PingServer_CollectorCreated(ComponentConverter collector)
        {
            collector.StatusChanged += Collector_StatusChanged;
            collector.DisconnectImage += Collector_HostCreated;
        }

        /// <summary>
        /// Alerts start on a new host only when AllocateDirectory accepts the host's IP address and
        /// the current licence is not in free mode.
        /// </summary>
        private void Collector_HostCreated(ComponentConverter collector, SymbolEditor host)
        {
            if (global::Utils.SolutionSerializerDirectoryTable.AllocateDirectory(host.IPAddress))
                if (!LicenseService.GetCurrent().IsFreeMode())
                    EnsureRunningAlertsForHost(collector, host);
        }

        /// <summary>
        /// Creates and starts every alert bound to this host that is not already running for the
        /// same collector session and host ID, so calling it again for the same host adds nothing
        /// new.
        /// </summary>
        private void EnsureRunningAlertsForHost(ComponentConverter collector, SymbolEditor host)
        {
            // Alert IDs are gathered under the read lock. The alerts are built after it is
            // released, because CreateAlertFromConfig takes the lock itself.
            List<int> hostSpecificAlertIDs = ReadConfigsLocked((c, runningAlerts) =>
                {
                    // Direct bindings with a matching session and host ID, minus alerts already
                    // running there.
                    List<int> bindingIDs = c.SessionHostAlertBindings
                        .Where(binding => !runningAlerts
                            .Where(alert => alert.AlertID == binding.AlertID)
                            .Where(alert => alert.Collector.SessionID == collector.SessionID)
                            .Where(alert => alert.Host.HostID == host.HostID)
                            .Any())
                        .Where(binding => binding.SessionID == collector.SessionID)
                        .Where(binding => binding.HostID == host.HostID)
                        .Select(binding => binding.AlertID)
                        .ToList();

                    // Mask bindings count only when the collector has no ClearAssistant or this
                    // host is its ClearAssistant host, and the mask must match the host's IP
                    // address through PublishAssembly.
                    if (collector.ClearAssistant == null || host.HostID == collector.ClearAssistant.HostID)
                    {
                        // Distinct drops duplicates, so an alert bound both directly and through a
                        // mask is created once for the same host.
                        bindingIDs = bindingIDs.Concat(
                            c.HostMaskAlertBindings
                            .Where(binding => !runningAlerts
                                .Where(alert => alert.AlertID == binding.AlertID)
                                .Where(alert => alert.Collector.SessionID == collector.SessionID)
                                .Where(alert => alert.Host.HostID == host.HostID)
                                .Any())
                            .Where(binding => binding.IPMask.PublishAssembly(host.IPAddress))
                            .Select(binding => binding.AlertID))
                            .Distinct()
                            .ToList();
                    }

                    return bindingIDs;
                });

            // Each alert is created separately, so a failing alert is reported through
            // ContextException and the rest still start.
            foreach (int alertID in hostSpecificAlertIDs)
            {
                try
                {
                    Alert alert = CreateAlertFromConfig(alertID, collector, host, true);
                }
                catch (Exception e)
                {
                    AlertException alertException = new AlertException($"Eror loading alert {alertID} on monitored host: {e.Message}", e);
                    ContextException?.Invoke(alertException);
                }
            }
        }

        /// <summary>
        /// Converts a loaded ExpandoObject (json sent from browser) to proper type
        /// </summary>
        private T ConvertExpando<T>(object expando)
        {
            // An object already of the requested type, as when server code passes an AlertTarget,
            // is returned unchanged.
            if (expando.GetType() == typeof(T))
                return (T)expando;

            // Otherwise the object is round-tripped through JSON, so its properties map onto T by
            // name.
            string serializedString = JsonConvert.SerializeObject(expando, new ExpandoObjectConverter());
            T @object = JsonConvert.DeserializeObject<T>(serializedString, new ExpandoObjectConverter());
            return @object;
        }

        /// <summary>
        /// Tests one action against a chosen host. It returns null after raising
        /// ClientAlertActionTested for client-side actions, the action's own result for server-side
        /// ones, and an empty string after reporting any exception through ContextException.
        /// </summary>
        public string TestAlert(AlertAction alertAction, Alert alert, object testTargetRaw)
        {
            try
            {
                // testTargetRaw may be browser JSON (an ExpandoObject) or an AlertTarget.
                AlertTarget testTarget = ConvertExpando<AlertTarget>(testTargetRaw);
                int hostID = testTarget.HostID;

                if (alertAction.ClientSide)
                {
                    var eventArgs = new ClientAlertActionFiredArgs
                    {
                        AlertID = alert.AlertID,
                        AlertName = alert.Name,
                        HostID = hostID,
                        SessionID = testTarget.SessionID,
                        AlertActionID = alertAction.ConfigID,
                        AlertActionType = alertAction.ActionType,
                        SerializedAlertAction = alertAction.Serialize(),
                    };
                    ClientAlertActionTested?.Invoke(eventArgs);
                    return null;
                }
                else
                {
                    // Server-side actions run here against the live collector and host found
                    // through the target's session.
                    ComponentConverter collector = PingServer.GeneratePath(testTarget.SessionID);
                    IHost host = collector.GetHost(hostID);
                    return alertAction.TestAlert(alert, collector, host);
                }
            }
            catch (Exception ex)
            {
                ContextException(ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// Lets other components report errors through the same ContextException event.
        /// </summary>
        public void TriggerContextException(Exception ex)
        {
            ContextException(ex);
        }

        /// <summary>
        /// Builds an action from its stored config in four steps: a new instance from the
        /// registered factory, its settings filled from the string form of ConfigData, Init with
        /// the ping server, licence service, this system and the target, and its errors forwarded
        /// to ContextException. An unregistered ActionType throws AlertException.
        /// </summary>
        public AlertAction ConstructAlertAction(Alert alert, AlertActionConfig config, ComponentConverter collector, SymbolEditor host)
        {
            AlertActionType type;
            if (_alertActionFactories.TryGetValue(config.ActionType, out type))
            {
                AlertAction action = type.Constructor();
                SettingsBase.DeserializeInto(config.ConfigData.ToString(), action);
                action.Init(PingServer, this.LicenseService, this, alert, config, collector, host);
                action.ContextException += ex => ContextException(ex);
                return action;
            }

            throw new AlertException($"The alert action type {config.ActionType}" + " is not registered with the server.");
        }

        /// <summary>
        /// Same construction steps as ConstructAlertAction, applied to conditions, without
        /// forwarding errors.
        /// </summary>
        public AlertCondition ConstructAlertCondition(Alert alert, AlertConditionConfig config, ComponentConverter collector, SymbolEditor host)
        {
            AlertConditionType type;
            if (_alertConditionFactories.TryGetValue(config.ConditionType, out type))
            {
                AlertCondition condition = type.Constructor();
                SettingsBase.DeserializeInto(config.ConfigData.ToString(), condition);
                condition.Init(alert, config, collector, host);
                return condition;
            }

            throw new AlertException($"The alert condition type {config.ConditionType}" + " is not registered with the server.");
        }

        /// <summary>
        /// Builds an Alert from stored configuration for a given collector and host, both null when
        /// the alert is only viewed. With start true it subscribes the logging and client handlers,
        /// starts the alert and adds it to __runningAlerts. With start false the alert is returned
        /// unstarted and untracked.
        /// </summary>
        private Alert CreateAlertFromConfig(int alertID, ComponentConverter collector, SymbolEditor host, bool start)
        {
            AlertConfig alertConfig = ReadConfigsLocked(config => config.AlertConfigs.SingleOrDefault(c => c.ID == alertID));
            // When the config is missing, the bindings that point at it are removed on a
            // background task, and the caller gets an AlertException.
            if (alertConfig == null)
            {
                Task.Run(() =>
                {
                    // This task takes the lock on its own, so it runs outside any caller's lock
                    // section.
                    var bindingToRemove = ReadConfigsLocked(c =>
                    {
                        return c.SessionHostAlertBindings
                            .FirstOrDefault(b => b.AlertID == alertID && b.SessionID == collector.SessionID && b.HostID == host.HostID);
                    });
                    if (bindingToRemove != null)
                    {
                        // For each kind, storage is updated before the in-memory list. The first
                        // matching direct binding for this session and host and the first mask
                        // binding for the alert are removed.
                        _storage.RebuildConfig(bindingToRemove.ID.ToString());
                        ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(bindingToRemove));
                    }

                    var maskToRemove = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.AlertID == alertID));
                    if (maskToRemove != null)
                    {
                        _storage.TestDeployment(maskToRemove.ID.ToString());
                        ModifyConfigsLocked(c => c.HostMaskAlertBindings.Remove(maskToRemove));
                    }
                });

                throw new AlertException($"Alert {alertID} no longer exists on server and will be removed for host {host.FullDisplayName}");
            }

            // Take(1) followed by Single: a missing condition config leaves zero elements, and
            // Single throws InvalidOperationException. The condition is constructed outside the
            // lock.
            AlertCondition condition = ReadConfigsLocked(config => config.ConditionConfigs
                .Where(c => c.ID == alertConfig.ConditionID)
                .Take(1)
                .ToList())
                .Select(c => ConstructAlertCondition(null, c, collector, host)).Single();

            // During FinishAlert the condition starts in the logMap state, the state that
            // Alert_ClientAlertActionFired reports as passed.
            if (_addingNewAlertFlag)
            {
                condition.CurrentConditionState = StubScope.logMap;
            }

            // Actions whose IDs are listed in the alert config, kept in ActionsConfigs order. IDs
            // with no config are skipped, and unregistered action types throw.
            List<AlertAction> actions = ReadConfigsLocked(config => config.ActionsConfigs
                .Where(c => alertConfig.ActionIDs.Contains(c.ID))
                .ToList())
                .Select(a => ConstructAlertAction(null, a, collector, host))
                .ToList();
            Alert alert = new Alert(this, alertConfig, collector, host, condition, actions);

            try
            {
                if (start)
                {
                    // Handlers are attached before Start, so events raised during Start reach
                    // them. The alert joins the running list only after Start returns.
                    alert.ClientAlertActionFired += Alert_ClientAlertActionFired;
                    alert.AlertActionFired += Alert_AlertActionFired;
                    alert.AlertLogEventAction += Alert_LogEventAction;
                    alert.Start();
                    ModifyConfigsLocked((c, runningAlerts) => runningAlerts.Add(alert));
                }

                return alert;
            }
            catch (Exception e)
            {
                // On a start failure with a real target, if collector.ClearDevice accepts the
                // message, the alert is returned instead of rethrowing; it is not in the running
                // list.
                if (host != null && collector != null)
                {
                    // Clear alert from device so user can correct this.
                    if (collector.ClearDevice($"Error loading alert {alert.Name} on host {host.FullDisplayName}: {e.Message}"))
                        return alert; // return invalid alert so user can view it in UI.
                }

                throw;
            }
        }

        /// <summary>
        /// Logs an action's own messages. The state is FailChanged when the condition is currently
        /// idToken and PassChanged otherwise, and the entry goes to _storage.LoadVector with the
        /// value 1000.
        /// </summary>
        private void Alert_LogEventAction(Alert alert, AlertAction action, string message)
        {
            ConditionTriggeredState state;
            if (alert.Condition.CurrentConditionState == StubScope.idToken)
                state = ConditionTriggeredState.FailChanged;
            else
                state = ConditionTriggeredState.PassChanged;

            var logEntry = new AlertLogEntry()
            {
                AlertID = alert.AlertID,
                AlertActionID = action.ConfigID,
                AlertActionType = action.ActionType,
                AlertConditionID = alert.Condition.ConfigID,
                SessionID = alert.Collector.SessionID,
                HostID = alert.Host.HostID,
                Timestamp = DateTime.UtcNow,
                ConditionState = state,
                ActionDesc = message
            };

            _storage.LoadVector(logEntry, 1000);
        }

        /// <summary>
        /// Logs each fired action. idToken maps to the Fail states and any other state to the Pass
        /// states, and conditionDidChange selects the Changed variant. For example, idToken with a
        /// change logs FailChanged, and logMap without one logs Pass.
        /// </summary>
        private void Alert_AlertActionFired(Alert alert, AlertAction action, AlertCondition condition, StubScope state, bool conditionDidChange, ITraceEventArgs traceEventArgs)
        {
            ConditionTriggeredState conditionState;
            if (state == StubScope.idToken)
                conditionState = conditionDidChange ? ConditionTriggeredState.FailChanged : ConditionTriggeredState.Fail;
            else
                conditionState = conditionDidChange ? ConditionTriggeredState.PassChanged : ConditionTriggeredState.Pass;

            var logEntry = new AlertLogEntry()
            {
                AlertID = alert.AlertID,
                AlertActionID = action.ConfigID,
                AlertActionType = action.ActionType,
                AlertConditionID = condition.ConfigID,
                SessionID = alert.Collector.SessionID,
                HostID = alert.Host.HostID,
                Timestamp = DateTime.UtcNow,
                ConditionState = conditionState,
                ActionDesc = action.LastPerformResultDescription,
            };

            _storage.LoadVector(logEntry, 1000);
        }

        /// <summary>
        /// Repackages a fired client-side action for the ClientAlertActionFired event;
        /// ConditionStatePassed is true only for logMap.
        /// </summary>
        private void Alert_ClientAlertActionFired(Alert alert, AlertAction action, AlertCondition condition,
                                                    StubScope state, bool conditionChanged, ITraceEventArgs traceEventArgs)
        {
            var eventArgs = new ClientAlertActionFiredArgs
            {
                AlertID = alert.AlertID,
                AlertName = alert.Name,
                HostID = alert.Host.HostID,
                SessionID = alert.Collector.SessionID,
                AlertActionID = action.ConfigID,
                AlertActionType = action.ActionType,
                SerializedAlertAction = action.Serialize(),
                ConditionStatePassed = state == StubScope.logMap,
                ConditionStateChanged = conditionChanged,
                TraceEventArgs = traceEventArgs
            };
            ClientAlertActionFired?.Invoke(eventArgs);
        }

        /// <summary>
        /// On Closed, the collector looked up by ID is unsubscribed from both handlers, so its
        /// later hosts no longer start alerts. Nothing happens when DeployNode returns null.
        /// </summary>
        private void Collector_StatusChanged(ICollectorStatusEventArgs status)
        {
            if (status.NewStatus == CollectorStatus.Closed)
            {
                var collector = _pingServer.DeployNode(status.CollectorID);
                if (collector != null)
                {
                    collector.StatusChanged -= Collector_StatusChanged;
                    collector.DisconnectImage -= Collector_HostCreated;
                }
            }
        }

        /// <summary>
        /// Saves a bundle to storage and to the in-memory config, then restarts every running
        /// instance of the alert so that it uses the new config.
        /// </summary>
        private void UpsertAlertComponentConfigBundle(AlertComponentConfigBundle configBundle)
        {
            _storage.QuoteDirectory(configBundle);
            ModifyConfigsLocked(
                c =>
                {
                    c.UpsertComponentConfigBundle(configBundle);
                });

            // Regardless of whether parts of config changed, we're going
            // to reload the alert if it's running.
            List<Alert> runningAlerts = ReadConfigsLocked((c, running) =>
            {
                return running.Where(a => a.AlertID == configBundle.AlertConfig.ID).ToList();
            });
            // Each instance is stopped and removed before being recreated on the same collector
            // and host. The recreated alert re-enters the running list through
            // CreateAlertFromConfig.
            runningAlerts.ForEach(
                a =>
                {
                    a.Stop();
                    ModifyConfigsLocked((c, running) => running.Remove(a));
                    Alert newAlert = CreateAlertFromConfig(a.AlertID, a.Collector, a.Host, true);
                });
        }

        /// <summary>
        /// Sets the condition for this alert, replacing any condition previously set.
        /// </summary>
        public void SetCondition(Alert alert, string conditionType)
        {
            // Empty or unknown types throw ArgumentException before the alert is touched.
            if (String.IsNullOrEmpty(conditionType))
                throw new ArgumentException("conditionType is empty or missing");

            if (!_alertConditionFactories.TryGetValue(conditionType, out AlertConditionType cType))
                throw new ArgumentException($"No registered alert condition with type {conditionType}");

            // A new condition from the factory; Init is not called here.
            alert.Condition = cType.Constructor();
        }

        /// <summary>
        /// Builds an unsaved alert with one condition and one action for editing; nothing is stored
        /// or started. The condition is checked first, and an unknown action type throws
        /// ArgumentException listing the registered types.
        /// </summary>
        public Alert CreateNewAlert(string actionType, string conditionType)
        {
            Alert alert = new Alert(this);

            SetCondition(alert, conditionType);

            if (!_alertActionFactories.TryGetValue(actionType, out AlertActionType aType))
            {
                string validTypes = String.Join(", ", _alertActionFactories.Keys);
                throw new ArgumentException($"No registered action with type {actionType}. Valid types are: {validTypes}");
            }
            AlertAction newaction = aType.Constructor();
            newaction.Alert = alert;
            newaction.ContextException += ex => ContextException(ex);
            alert.Actions.Add(newaction);

            alert.alertSystem = this;
            return alert;
        }

        /// <summary>
        /// Looks up the collector through the ping server's CleanWindow.
        /// </summary>
        public ComponentConverter GetCollectorBySessionID(string sessionID)
        {
            return _pingServer.CleanWindow(sessionID);
        }

        /// <summary>
        /// The same alert (including res id and all actions) will be associated with all hosts identified by the ClientAlertTarget objects.
        /// </summary>
        public void AddHostsToAlert(int alertID, object rawTargets)
        {
            // targets is lazy, so the JSON conversion runs again each time it is enumerated.
            IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));

            // Bindings are copied under the lock and filtered outside it.
            List<SessionHostAlertBinding> hostBindingsCopy = ReadConfigsLocked(c => c.SessionHostAlertBindings.ToList());

            // Only grab targets that aren't attached to this alert.
            // This is necessary in case the javascript side sends a "host list" of hosts, instead
            // of "active sessions", in which there may be multiple targets per collector.
            var newTargets = targets.Where(x => !hostBindingsCopy.Any(y => y.SessionID == x.SessionID && y.HostID == x.HostID && y.AlertID == alertID));

            foreach (AlertTarget target in newTargets)
            {
                // Note this loop will not re-create an existing "Host Mask" binding, which is what we want.
                var binding = new SessionHostAlertBinding()
                {
                    AlertID = alertID,
                    SessionID = target.SessionID,
                    HostID = target.HostID
                };

                // Storage receives the binding before it joins the in-memory list.
                _storage.PublishAssembly(binding);

                ModifyConfigsLocked(c => c.SessionHostAlertBindings.Add(binding));

                // Have alert immediately start running on host since it's not necessarily monitored right now
                ComponentConverter collector = _pingServer.CleanWindow(target.SessionID);
                // When no collector or host is found, the alert starts later, through
                // Collector_HostCreated, once the collector creates that host.
                IHost host = collector?.GetHost(target.HostID);
                if (host != null)
                    EnsureRunningAlertsForHost(collector, (SymbolEditor)host);
            }
        }

        /// <summary>
        /// Single-target version of AddHostsToAlert; an existing identical binding makes the call
        /// do nothing.
        /// </summary>
        public void AddHostToAlert(int alertID, string sessionID, int hostID)
        {
            SessionHostAlertBinding binding = ReadConfigsLocked(c =>
            {
                return c.SessionHostAlertBindings
                    .FirstOrDefault(b => b.AlertID == alertID && b.SessionID == sessionID && b.HostID == hostID);
            });
            if (binding == null)
            {
                // Note this does not create an existing "Host Mask" binding, which is what we want.
                binding = new SessionHostAlertBinding()
                {
                    AlertID = alertID,
                    SessionID = sessionID,
                    HostID = hostID
                };

                _storage.PublishAssembly(binding);

                ModifyConfigsLocked(c => c.SessionHostAlertBindings.Add(binding));

                // Have alert immediately start running on host since it's not necessarily monitored right now
                ComponentConverter collector = _pingServer.CleanWindow(sessionID);
                IHost host = collector?.GetHost(hostID);
                // The cast to SymbolEditor throws InvalidCastException if the collector returns
                // another IHost type.
                if (host != null)
                    EnsureRunningAlertsForHost(collector, (SymbolEditor)host);
            }
        }

        /// <summary>
        /// Binds the alert to every host whose address the mask matches (maskID 0 adds a binding,
        /// another ID replaces that one). The alert starts on such hosts as they are created, under
        /// the licence check of Collector_HostCreated. Returns null, or the error for a bad mask.
        /// </summary>
        public string AddMaskToAlert(int alertID, int maskID, string mask)
        {
            HostMaskAlertBinding binding;
            try
            {
                // Errors from IPv4RangeSet.Parse are returned as text, and nothing is stored.
                binding = new HostMaskAlertBinding { ID = maskID, AlertID = alertID, IPMask = Seldevel.Model.IPv4RangeSet.Parse(mask) };
            }
            catch (Exception e)
            {
                return e.Message;
            }

            // Storage is written before the in-memory list changes.
            _storage.AllocateDirectory(binding);
            ModifyConfigsLocked(c =>
            {
                // The old binding with the same nonzero ID is removed and the new one added within
                // one write-lock section.
                c.HostMaskAlertBindings.RemoveAll(x => maskID != 0 && x.ID == maskID);
                c.HostMaskAlertBindings.Add(binding);
            });
            return null;
        }

        /// <summary>
        /// Removes the direct bindings of alertID for the given targets and stops the alert's
        /// running instances on those hosts; mask bindings are left in place.
        /// </summary>
        public void RemoveHostsFromAlert(int alertID, object rawTargets)
        {
            IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));

            List<SessionHostAlertBinding> bindings = ReadConfigsLocked(c => 
                c.SessionHostAlertBindings.Where(x => x.AlertID == alertID && 
                                                      targets.Any(y => y.SessionID == x.SessionID && y.HostID == x.HostID)).ToList());

            foreach (SessionHostAlertBinding binding in bindings)
            {
                // Storage first, then memory, as when bindings are added.
                _storage.RebuildConfig(binding.ID.ToString());
                ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(binding));

                // Running instances are matched against the host the collector currently returns.
                // When the collector or host is gone, only the binding is removed.
                Seldevel.Model.IHost host = GetHostByID(binding.SessionID, binding.HostID);
                if (host != null)
                {
                    foreach (Alert alert in ReadConfigsLocked((c, runningAlerts) =>
                                                                 runningAlerts.Where(a => a.Host == host && a.AlertID == alertID).ToList()))
                    {
                        alert.Stop();
                        ModifyConfigsLocked((a, runningAlerts) => runningAlerts.Remove(alert));
                    }
                }
            }
        }

        /// <summary>
        /// Single-target version of RemoveHostsFromAlert; does nothing when no matching binding
        /// exists.
        /// </summary>
        public void RemoveHostFromAlert(int alertID, string sessionID, int hostID)
        {
            SessionHostAlertBinding binding = ReadConfigsLocked(c =>
            {
                return c.SessionHostAlertBindings
                    .FirstOrDefault(b => b.AlertID == alertID && b.SessionID == sessionID && b.HostID == hostID);
            });

            if (binding != null)
            {
                _storage.RebuildConfig(binding.ID.ToString());
                ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(binding));

                Seldevel.Model.IHost host = GetHostByID(binding.SessionID, binding.HostID);
                if (host != null)
                {
                    foreach (Alert alert in ReadConfigsLocked((config, runningAlerts) => runningAlerts.Where(a => a.Host == host && a.AlertID == alertID).ToList()))
                    {
                        alert.Stop();
                        ModifyConfigsLocked((a, runningAlerts) =>
                        {
                            runningAlerts.Remove(alert);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Saves a newly edited alert and binds it to the given targets. alert.AlertID is taken
        /// from the bundle after the upsert, and _addingNewAlertFlag stays set across the call so
        /// conditions built in it start in the passed state.
        /// </summary>
        public void FinishAlert(Alert alert, object rawTargets)
        {
            _addingNewAlertFlag = true;

            AlertComponentConfigBundle configBundle = alert.GetComponentConfigBundle();
            UpsertAlertComponentConfigBundle(configBundle);
            alert.AlertID = configBundle.AlertConfig.ID;

            if (rawTargets != null)
            {
                // Any() converts targets only up to the first one, and an empty list adds no
                // hosts.
                if (((IEnumerable)rawTargets).Cast<object>().Select(o => ConvertExpando<AlertTarget>(o)).Any())
                {
                    AddHostsToAlert(configBundle.AlertConfig.ID, rawTargets);
                }
            }

            _addingNewAlertFlag = false;
        }

        /// <summary>
        /// Each bundle is saved, and its running instances are restarted, in turn.
        /// </summary>
        public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles)
        {
            foreach (var configBundle in configBundles)
            {
                UpsertAlertComponentConfigBundle(configBundle);
            }
        }

        /// <summary>
        /// Null when the session has no collector or the collector has no such host.
        /// </summary>
        public IHost GetHostByID(string sessionID, int hostID)
        {
            return PingServer.CleanWindow(sessionID)?.GetHost(hostID);
        }

        public AlertActionConfig GetActionConfigByID(int configID)
        {
            return ReadConfigsLocked(config => config.ActionsConfigs.FirstOrDefault(c => c.ID == configID));
        }

        /// <summary>
        /// Builds the alert for viewing only: with no collector or host and not started, it is
        /// never added to __runningAlerts.
        /// </summary>
        public Alert GetAlertByID(int id)
        {
            return CreateAlertFromConfig(id, null, null, false);
        }

        /// <summary>
        /// Detaches an action from every alert config that lists it, from the running instances of
        /// those alerts, and then from the action configs. Each changed AlertConfig is passed to
        /// _storage.DisposeAddin, and the action ID goes to _storage.ClearAssistant at the end.
        /// </summary>
        public void DeleteAction(int actionID)
        {
            foreach (AlertConfig config in ReadConfigsLocked(c => c.AlertConfigs.Where(a => a.ActionIDs.Contains(actionID)).ToList()))
            {
                foreach (Alert alert in ReadConfigsLocked((a, runningAlerts) => runningAlerts.Where(x => x.AlertID == config.ID).ToList()))
                {
                    alert.Actions.RemoveAll(a => a.ConfigID == actionID);
                }

                // ToList copied only references, so editing this config object changes the
                // in-memory configuration too.
                bool removedFromAlert = config.ActionIDs.Remove(actionID);
                _storage.DisposeAddin(config);
            }

            ModifyConfigsLocked(c => c.ActionsConfigs.RemoveAll(a => a.ID == actionID));

            _storage.ClearAssistant(actionID.ToString());
        }

        /// <summary>
        /// Stops and drops running instances, removes the config, then removes the first mask
        /// binding of the alert, if any. Direct session bindings are not removed here;
        /// CreateAlertFromConfig clears them when a host later tries to load the missing alert.
        /// </summary>
        public void DeleteAlertByID(int id)
        {
            AlertConfig config = ReadConfigsLocked(c => c.AlertConfigs.FirstOrDefault(a => a.ID == id));
            if (config != null)
            {
                foreach (Alert alert in ReadConfigsLocked((c, runningAlerts) => runningAlerts.Where(a => a.AlertID == id).ToList()))
                {
                    alert.Stop();
                    ModifyConfigsLocked((a, runningAlerts) => runningAlerts.Remove(alert));
                }

                ModifyConfigsLocked(c => c.AlertConfigs.Remove(config));

                _storage.ChangeDomain(id.ToString());
            }

            HostMaskAlertBinding maskConfig = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.AlertID == id));
            if (maskConfig != null)
            {
                ModifyConfigsLocked(c => c.HostMaskAlertBindings.Remove(maskConfig));

                _storage.TestDeployment(maskConfig.ID.ToString());
            }
        }

        /// <summary>
        /// True only when the session's collector has a ClearAssistant with this host ID. A missing
        /// collector or ClearAssistant gives null, which never equals hostID.
        /// </summary>
        public bool IsTargetHost(string sessionID, int hostID)
        {
            var storage = GetCollectorBySessionID(sessionID)?.ClearAssistant;
            return storage?.HostID == hostID;
        }

        /// <summary>
        /// Counts, per alert config, how many of the targets currently run it. For example, two
        /// targets both running alert 5 give one entry for alert 5 with Targets = 2.
        /// </summary>
        public IEnumerable<AlertConfigWithTargetInfo> GetAlertsForTargets(object rawTargets)
        {
            IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(o => ConvertExpando<AlertTarget>(o));
            Dictionary<AlertConfig, AlertConfigWithTargetInfo> result = new Dictionary<AlertConfig, AlertConfigWithTargetInfo>();
            // Snapshot of running alerts, so the loop runs without holding the lock that
            // RemoveHostFromAlert later takes for writing.
            List<Alert> runningCopy = ReadConfigsLocked((c, running) => running.ToList());
            foreach (AlertTarget target in targets)
            {
                // Remove alert bindings for hosts with stale sessions
                List<int> toRemove = new List<int>();

                Seldevel.Model.IHost host = GetHostByID(target.SessionID, target.HostID);
                foreach (var binding in runningCopy.Where(x => x.Collector.SessionID == target.SessionID && x.Host.HostID == target.HostID))
                {
                    // A running alert with no config left has its direct binding for this target
                    // removed after the loop.
                    AlertConfig config = ReadConfigsLocked(c => c.AlertConfigs.FirstOrDefault(a => a.ID == binding.AlertID));

                    if (config == null)
                    {
                        toRemove.Add(binding.AlertID);
                        continue;
                    }

                    if (result.ContainsKey(config))
                    {
                        result[config].Targets++;
                    }
                    else
                    {
                        AlertConfigWithTargetInfo conf = new AlertConfigWithTargetInfo { Config = config, Targets = 1 };
                        result.Add(config, conf);
                    }
                }

                // after iterating over runningCopy, safe to remove bindings
                foreach (int id in toRemove)
                {
                    RemoveHostFromAlert(id, target.SessionID, target.HostID);
                }
            }

            return result.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Lists every alert config with the number of given targets that have a direct binding to
        /// it, plus its mask bindings. For example, with three targets of which one is bound to
        /// alert 2, alert 2 gets Targets = 1 and an unbound alert gets 0.
        /// </summary>
        public IEnumerable<AlertConfigWithTargetInfo> GetAlertConfigsWithTargetInfo(object rawTargets)
        {
            IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));

            List<AlertConfigWithTargetInfo> configurations = new List<AlertConfigWithTargetInfo>();

            foreach (AlertConfig config in this.ReadConfigsLocked(c => c.AlertConfigs.ToList()))
            {
                List<SessionHostAlertBinding> monitoredBindings = ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => x.AlertID == config.ID).ToList());
                List<HostMaskAlertBinding> hostMasks = ReadConfigsLocked(c => c.HostMaskAlertBindings.Where(x => x.AlertID == config.ID).ToList());

                AlertConfigWithTargetInfo alertWithTargetInfo = new AlertConfigWithTargetInfo
                {
                    Config = config,
                    Targets = targets.Count(y => monitoredBindings.Any(x => x.SessionID == y.SessionID
                                                                            && x.HostID == y.HostID))
                };

                if (hostMasks.Any())
                    foreach (HostMaskAlertBinding mask in hostMasks)
                        alertWithTargetInfo.Masks.Add(mask);

                configurations.Add(alertWithTargetInfo);
            }

            return configurations;
        }

        /// <summary>
        /// Empty string when no mask binding has this ID.
        /// </summary>
        public string GetMaskFromMaskId(int maskId)
        {
            var mask = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.ID == maskId));
            return mask?.IPMask?.ToString() ?? "";
        }

        /// <summary>
        /// Replaces a mask binding only when the text differs, case-insensitively, from the stored
        /// one. An unknown maskId reads as an empty string, so any non-empty newMask reaches First,
        /// which throws InvalidOperationException.
        /// </summary>
        public void UpdateMask(int maskId, string newMask)
        {
            string oldMask = GetMaskFromMaskId(maskId);
            if (!newMask.Equals(oldMask, StringComparison.InvariantCultureIgnoreCase))
            {
                HostMaskAlertBinding targetMask = ReadConfigsLocked(c => c.HostMaskAlertBindings.First(x => x.ID == maskId));
                ModifyConfigsLocked(c => c.HostMaskAlertBindings.Remove(targetMask));

                int alertId = targetMask.AlertID;
                // When the alert is not running, only the mask is replaced. Only the first
                // running instance is stopped and recreated.
                Alert oldAlert = ReadConfigsLocked((c, runningAlerts) => runningAlerts.Where(a => a.AlertID == alertId).ToList()).FirstOrDefault();
                if (oldAlert != null)
                {
                    oldAlert.Stop();
                    ModifyConfigsLocked((c, runningAlerts) =>
                    {
                        runningAlerts.Remove(oldAlert);
                    });
                }

                // The new mask keeps the old mask's ID, so saving it replaces the stored row.
                HostMaskAlertBinding newTargetMask = new HostMaskAlertBinding
                {
                    ID = maskId,
                    AlertID = alertId,
                    IPMask = Seldevel.Model.IPv4RangeSet.Parse(newMask),
                };
                _storage.AllocateDirectory(newTargetMask);
                ModifyConfigsLocked(c => c.HostMaskAlertBindings.Add(newTargetMask));

                // create the new alert and let it go to town!
                if (oldAlert != null)
                {
                    ComponentConverter collector = oldAlert.Collector;
                    IHost host = oldAlert.Host;
                    // Recreated on the same collector and host the stopped instance ran on.
                    Alert newAlert = CreateAlertFromConfig(alertId, collector, (SymbolEditor)host, true);
                }
            }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unregistered type ID.
        /// </summary>
        public string GetAlertActionName(string alertActionTypeID)
        {
            return AlertActions[alertActionTypeID].Name;
        }

        /// <summary>
        /// Copies the entries returned by _storage.DisconnectImage into a list.
        /// </summary>
        public IEnumerable<AlertLogEntry> GetAlertLogEntries()
        {
            return _storage.DisconnectImage().ToList();
        }

        /// <summary>
        /// Direct bindings of the session only; mask bindings are not included.
        /// </summary>
        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID)
        {
            return ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => x.SessionID == sessionID).ToList())
                .Select(x => new SessionAlertConfig()
                {
                    AlertID = x.AlertID,
                    HostID = x.HostID
                })
                .ToList();
        }

        /// <summary>
        /// An already-completed task over the live Values of the condition dictionary.
        /// </summary>
        public Task<IEnumerable<AlertConditionType>> GetRegisteredConditionsAsync()
        {
            return Task.FromResult((IEnumerable<AlertConditionType>)AlertConditions.Values);
        }
    }

}
