/*
 * Binds one collector to a display handle and keeps a trace-graph model (ConnectionInfo) and a
 * time-graph collection (MenuInfo) in step with it. The constructor builds both models and hooks
 * their callbacks and error events to this object. ResolveWindow attaches an ICollector, copies
 * its configuration, interval and data time range, and subscribes to its events. Those events are
 * then either applied to the graph models or raised again through this class's own events.
 * Configuration ID, trace interval and persistence mode are held in fields so they can be set
 * before a collector exists, and AddPage detaches the collector so another can be attached.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;

using Seldevel.Common;

using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Licensing;
using Seldevel.Settings;

using Seldevel.Model;

namespace CoreLib
{
    public class SymbolAttribute : ToolboxEventArgs
    {
        #region Initialization
        
        public ILicenseService licenseService;

        /// <summary>
        /// TgvmCollection receives the license's EffectiveMode as read at construction time.
        /// _traceInterval starts from hp's default and is replaced once a collector is attached or
        /// reports a new interval.
        /// </summary>
        public SymbolAttribute(IPingServer pingServer, ILicenseService licenseService, DisplaySettings displaySettings, GeneralSettings generalSettings, TreeNodeConverter defaultColDefs, VectorInfo uiThreadRunner) : base(pingServer, displaySettings, generalSettings)
        {
            UIThreadRunner = uiThreadRunner;
            hp = pingServer;
            this.licenseService = licenseService;

            ColDefs = defaultColDefs.PublishAssembly();
            DefaultColDefs = defaultColDefs;
            TraceGraphViewModel = new ConnectionInfo(this, defaultColDefs);
            // These delegates let the trace graph ask for the target host and for time-graph
            // presence without holding the collector; GetTargetHost reads _collector directly, so
            // it relies on a collector being attached.
            TraceGraphViewModel.GetTargetHost = GetTargetHost;
            TraceGraphViewModel.HostHasTimegraph = HostHasTimeGraph;
            // Errors from both models end up in RebuildConfig through the two small handlers near
            // the end of the class.
            TraceGraphViewModel.PublishAssembly += OnTraceGraphError;
            TgvmCollection = new MenuInfo(hp, this, false, this.licenseService.GetCurrent().EffectiveMode);
            TgvmCollection.DisposeAddin += OnTimeGraphCollectionError;
            TgvmCollection.AllocateDirectory += OnTimeGraphsChanged;
            // GetHostIndex ignores the name and forwards the host to the trace graph's
            // BatchBuildRegistry via DisableProcess.
            TgvmCollection.kz = GetHostIndex;

            // Any change reported by ho.ChangeDomain re-runs OnDisplayStateChanged, which decides
            // whether the trace graph should search at the focus edge.
            ho.ChangeDomain += OnDisplayStateChanged;

            _traceInterval = hp.GetDefaultTraceInterval();
        }

        private int GetHostIndex(IHost host, string name)
        {
            return DisableProcess(host);
        }

        /// <summary>
        /// The trace graph is disconnected on every change. Only when no time graphs remain does
        /// the mode change: lastTimer falls back to idToken, and currentFilter turns live scrolling
        /// back on. Other modes are left as they are.
        /// </summary>
        private void OnTimeGraphsChanged(TemplateStream change)
        {
            TraceGraphViewModel.DisconnectImage();

            if (!TgvmCollection.HasTimeGraphs)
            {
                if (ho.InteractionMode == ControlFactory.ToolbarQueue.lastTimer)
                {
                    ho.InteractionMode = ControlFactory.ToolbarQueue.idToken;
                } else if (ho.InteractionMode == ControlFactory.ToolbarQueue.currentFilter)
                {
                    ho.IsLiveScrolling = true;
                }
            }
        }

        private void OnDisplayStateChanged()
        {
            // lastTimer and logMap always trigger the search. currentFilter and idToken trigger it
            // only when live scrolling is off or the collector is not running, so a running,
            // live-scrolling view skips it.
            if (ho.InteractionMode == ControlFactory.ToolbarQueue.lastTimer ||
                ho.InteractionMode == ControlFactory.ToolbarQueue.logMap ||
                (
                 (ho.InteractionMode == ControlFactory.ToolbarQueue.currentFilter ||
                  ho.InteractionMode == ControlFactory.ToolbarQueue.idToken)
                 && (!ho.IsLiveScrolling || !IsRunning)
                ))
                TraceGraphViewModel.SearchAssistant(ho.FocusRightTime);
        }

        /// <summary>
        /// Host rename handler. The trace graph is updated first, then OrderEmulator subscribers
        /// get the args. When no collector is attached, TargetHost?.HostID is null and the
        /// comparison is false, so the target copy and DeleteStub are skipped.
        /// </summary>
        protected virtual void ViewOutline(IHostNameResolutionArgs args)
        {
            TraceGraphViewModel.LoadVector(args.HostID, args.AliasName, args.HostName);

            if (OrderEmulator != null) OrderEmulator(args);

            if (args.HostID == TargetHost?.HostID)
            {
                TargetHost.AliasName = args.AliasName;
                TargetHost.HostName = args.HostName;

                // Copying the event to a local keeps a handler removed between the null check and
                // the call from causing a null invocation.
                var ev = DeleteStub;
                ev?.Invoke(TargetHost);
            }
        }

        /// <summary>
        /// Trace hop handler. ShowCommand subscribers see the args before the time-graph collection
        /// processes them, and IsVisible is passed along with them.
        /// </summary>
        protected virtual void BuildCondition(ITraceEventArgs args)
        {
            if (ShowCommand != null) ShowCommand(args);

            TgvmCollection.ClearDomain(args, IsVisible);

            // MostRecentTrace only moves forward. The write goes through UIThreadRunner with a 500
            // ms limit, and a cancelled or timed-out write is ignored so the rest of this handler
            // still runs.
            if (ho.MostRecentTrace < args.TraceDate)
            {
                try
                {
                    UIThreadRunner.Invoke(() => ho.MostRecentTrace = args.TraceDate, TimeSpan.FromMilliseconds(500));
                }
                catch (OperationCanceledException)
                {
                }
                catch (TimeoutException)
                {
                }
            }

            // Per-host trace graph updates happen on each hop only when
            // ho.InstantTraceGraphHostUpdates is set.
            if (ho.InstantTraceGraphHostUpdates)
                TraceGraphViewModel.ChangeAssembly(args.HostID, args.TraceDate, args.RouteHosts);
        }

        public int DisableProcess(IHost host)
        {
            return TraceGraphViewModel.BatchBuildRegistry(host);
        }

        /// <summary>
        /// Returns false when no collector is attached. Hosts are matched by HostID, so two objects
        /// describing the same host compare equal.
        /// </summary>
        public bool OrderAspect(IHost host)
        {
            return (TargetHost != null) && TargetHost.HostID == host.HostID;
        }

        #region Tool Pane Content Specific to Collector

        /// <summary>
        /// CollectorID is null without a collector, so any non-null ID fails the check then.
        /// </summary>
        private bool IsCurrentCollector(string collectorID)
        {
            return collectorID == CollectorID;
        }

        #endregion

        /// <summary>
        /// Toggles deployment for the current target host and discards the returned ProjectHelper,
        /// unlike ExtractAction.
        /// </summary>
        public void ConnectTextFile()
        {
            TgvmCollection.ToggleDeployment(TargetHost, CollectorID);
        }

        /// <summary>
        /// A null collector is ignored. A second call throws until AddPage clears _collector. The
        /// collector's configuration ID and interval overwrite any values stored earlier through
        /// AllocateDirectory or DisposeAddin.
        /// </summary>
        public void ResolveWindow(ICollector collector, bool subscribe = true)
        {
            if (collector == null) return;

            if (_collector != null) throw new Exception("This PingHandle is already linked to a collector. HandleNewCollector should be called only once.");

            _collector = collector;

            _configurationID = _collector.GetConfigurationID();
            _traceInterval = _collector.GetTraceInterval();

            // Collectors needing full data aggregation force currentFilter mode with a 5-minute
            // time-graph period and live scrolling.
            if (_collector.RequiresEntireDataAggregation())
            {
                ho.InteractionMode = ControlFactory.ToolbarQueue.currentFilter;
                ho.TimeGraphPeriod = TimeSpan.FromMinutes(5);
                ho.IsLiveScrolling = true;
            }
            
            // A mode stored by OpenProject before any collector existed is pushed now, and both
            // the pending and cached modes are cleared so ListMemory asks the collector
            // afterwards.
            if (_pendingPersistenceMode.HasValue)
            {
                _collector.SetPersistenceMode(_pendingPersistenceMode.Value);
                _pendingPersistenceMode = CachedPersistentMode = null;
            }

            IDateTimeRange idrange = collector.GetDataTemporals();
            DateTime validToLocal = idrange.End.ToLocalTime();

            // These bounds are later used by EnableMemory to clamp export ranges.
            ho.OldestTrace = idrange.Start;
            ho.MostRecentTrace = idrange.End;
            ho.TimeGraphRightTime.ToLocalTime();

            // Every handler added here is removed in AddPage; a handler added only here would keep
            // firing after the collector is detached.
            if (subscribe)
            {
                _collector.TraceHopEvent += BuildCondition;
                _collector.HostHasAlertChanged += OnHostHasAlertChanged;
                _collector.HostNameChanged += ViewOutline;
                _collector.StatusChanged += OnStatusChanged;
                _collector.UINotice += OnUINotice;
                _collector.PersistenceModeChanged += OnPersistenceModeChanged;
                _collector.ConfigurationChanged += OnConfigurationChanged;

                _collector.TraceIntervalChanged += OnTraceIntervalChanged;

                _collector.TargetHostChanged += OnTargetHostChanged;
            }
            
            // FindControl reports the collector's current persistence mode so listeners start in
            // sync, before the trace graph gets the collector and DisconnectPartition signals the
            // attach is complete.
            var ev = FindControl;
            ev?.Invoke(_collector.GetPersistenceMode());

            TraceGraphViewModel.BuildCondition(_collector);

            var ev2 = DisconnectPartition;
            ev2?.Invoke();
        }

        private void OnTargetHostChanged(ITargetHostChangedArgs args)
        {
            if (SaveMethod != null) SaveMethod(args);
        }

        private void OnHostHasAlertChanged(IHostHasAlertChangedArgs args)
        {
            TraceGraphViewModel.FindConfig(args.HostID, args.HasAlert);
        }

        private void OnConfigurationChanged(IConfigurationChangedArgs args)
        {
            // Keeps _configurationID current so QuoteDirectory returns the collector's ID, and
            // BatchBuildRegistry handlers see the new value.
            _configurationID = args.ConfigurationID;
            var ev = BatchBuildRegistry;
            ev?.Invoke(args);
        }

        private void OnTraceIntervalChanged(ITraceIntervalChangedArgs args)
        {
            // Keeps _traceInterval current so PublishAssembly returns the collector's interval.
            _traceInterval = args.Interval;
            if (TestBuilder != null) TestBuilder(args);
        }

        private void OnPersistenceModeChanged(ISessionPersistenceModeChangedEventArgs args)
        {
            var ev = FindControl;
            ev?.Invoke(args.NewMode);
        }

        private void OnUINotice(string notice)
        {
            UncheckPage?.Invoke(notice);
        }
        
        private void OnStatusChanged(ICollectorStatusEventArgs args)
        {
            // Status events for other collectors are ignored. Paused or Running refreshes the time
            // graphs, and FormatComponent is raised for any status of this collector.
            if (IsCurrentCollector(args.CollectorID))
            {
                if (args.NewStatus == CollectorStatus.Paused || args.NewStatus == CollectorStatus.Running)
                    RefreshTimeGraphs();

                FormatComponent?.Invoke(args);
            }
        }

        /// <summary>
        /// Creates a trace on a sentinel through hp and attaches the collector found under the
        /// returned ID. If none is found, nothing is attached and no error is raised.
        /// </summary>
        public async Task QuoteGroup(string target, string configurationID, TimeSpan interval, long hubSentinelID)
        {
            ICollector c;
            string sid;

            sid = await hp.CreateNewTraceOnSentinel(target, configurationID, interval, hubSentinelID, true);
            c = hp.GetCollectorByID(sid);

            if (c != null)
            {
                ResolveWindow(c);
            }

            return;
        }

        /// <summary>
        /// Same flow as QuoteGroup, but for a direct target and address, with the collector looked
        /// up asynchronously.
        /// </summary>
        public async Task LoadEditor(string target, IPAddress targetAddress, string configurationID, string sessionName, TimeSpan interval, bool option)
        {
            ICollector x;
            string sid;

            sid = await hp.CreateNewTraceAsync(target, targetAddress, configurationID, sessionName, interval, null, option);
            x = await hp.GetCollectorByIDAsync(sid);

            if (x != null)
            {
                ResolveWindow(x);
            }

            return;
        }

        public async Task EnableMemory(Stream output, int maxSamples = -1, DateTime start = default(DateTime), DateTime end = default(DateTime))
        {
            byte[] results;

            // A bound left at default is replaced by the matching edge of the current focus window;
            // a bound passed in is kept as given.
            if (start == default(DateTime))
                start = ho.FocusLeftTime;
            if (end == default(DateTime))
                end = ho.FocusRightTime;

            // Both defaulted and explicit bounds are clamped into the collected range. Example:
            // focus 10:00–10:30, OldestTrace 09:00, MostRecentTrace 10:20 gives an export of
            // 10:00–10:20.
            if (end > ho.MostRecentTrace)
                end = ho.MostRecentTrace;

            if (start < ho.OldestTrace)
                start = ho.OldestTrace;

            // The license is read on each call, and maxSamples (-1 by default) is passed through
            // unchanged.
            results = await hp.SavePP2(CollectorID, start, end, maxSamples, licenseService.GetCurrent());
            output.Write(results, 0, results.Count());
        }

        public async Task BatchBuildForm(Stream output)
        {
            // Passes default dates and -1 straight to SavePP2, with no focus window or clamping.
            var results = await hp.SavePP2(CollectorID, default(DateTime), default(DateTime), -1, licenseService.GetCurrent());
            output.Write(results, 0, results.Count());
        }

        public void JoinAddin(Stream output, bool includeHeaders, string delimiter, long start, long end)
        {
            // Disposing a StreamWriter built on a stream also closes that stream, so the caller's
            // output cannot be written to afterwards.
            using (StreamWriter sw = new StreamWriter(output, Encoding.UTF8))
            {
                string csv = _collector.GetCsvString(includeHeaders, delimiter, start, end);
                sw.Write(csv);
            }
        }

        public ProjectHelper ExtractAction(IHost host)
        {
            return TgvmCollection.ToggleDeployment(host, CollectorID);
        }

        /// <summary>
        /// The period comes from ho.TimeGraphPeriod, while the average latency covers
        /// TimeGraphLeftTime to TimeGraphRightTime.
        /// </summary>
        public float ExtractRegistry(out TimeSpan period)
        {
            period = ho.TimeGraphPeriod;
            return _collector.GetTargetHostAverageLatency(ho.TimeGraphLeftTime, ho.TimeGraphRightTime);
        }

        public IRouteHostStats ListToolbar(int[] hostIDs, DateTime start, DateTime end)
        {
            // A null hostIDs asks for stats across all hosts, otherwise only for the listed IDs.
            // StatDefs is attached to a non-null result so it carries the same definitions.
            var v = hostIDs != null ? _collector.GetTraceStatsByHostIDs(hostIDs, start, end, ColDefs.StatDefs.ChangeDomain()) : _collector.GetTraceStats(start, end, ColDefs.StatDefs.ChangeDomain());
            if (v != null)
                v.SetStatDefs(ColDefs.StatDefs);
            return v;
        }

        public void OrderAction()
        {
            // Needs an attached collector.
            _collector.Start();
        }

        public void CleanWindow()
        {
            // Pauses only a running collector; any other status, or no collector, leaves things
            // unchanged.
            if (HasCollector && _collector.GetStatus() == CollectorStatus.Running)
            {
                CollectorStatus result;
                result = _collector.Pause();
            }
        }
        
        private void RefreshTimeGraphs()
        {
            TgvmCollection.TestDeployment();
        }

        public IHost TestPciture(int hostID)
        {
            // Both checks throw before the collector is used: one when nothing is attached, one
            // when its ID is null or whitespace.
            if (!HasCollector)
                throw new Exception("SyntaxHandle has not been assigned a collector");

            if (string.IsNullOrWhiteSpace(CollectorID))
                throw new Exception("Current collector ID is not populated");

            return _collector.GetHost(hostID);
        }

        /// <summary>
        /// Both graph models are cleared first. Handlers are removed from the collector that hp
        /// returns for CollectorID; if hp returns null, no handlers are removed, yet _collector is
        /// still cleared.
        /// </summary>
        public void AddPage(bool closeCollector)
        {
            TraceGraphViewModel.ViewOutline();

            TgvmCollection.ChangeDomain();

            if (HasCollector)
            {
                var c = hp.GetCollectorByID(CollectorID);
                if (c != null)
                {
                    c.TraceHopEvent -= BuildCondition;
                    c.HostHasAlertChanged -= OnHostHasAlertChanged;
                    c.HostNameChanged -= ViewOutline;
                    c.StatusChanged -= OnStatusChanged;
                    c.UINotice -= OnUINotice;
                    c.PersistenceModeChanged -= OnPersistenceModeChanged;
                    c.ConfigurationChanged -= OnConfigurationChanged;

                    c.TraceIntervalChanged -= OnTraceIntervalChanged;
                    c.TargetHostChanged -= OnTargetHostChanged;

                    // With closeCollector false, the collector is only detached and keeps its
                    // current status.
                    if (closeCollector)
                    {
                        CollectorStatus result;
                        result = c.Close(false);
                    }
                }
            }
            // Clearing the link lets ResolveWindow attach a collector again.
            // _pendingPersistenceMode is not cleared, so a mode stored by OpenProject is pushed to
            // the next collector.
            _collector = null;
        }

        public override void Dispose()
        {
            // The base class is disposed before the graph models are cleared.
            base.Dispose();
            TraceGraphViewModel.ViewOutline();
            TraceGraphViewModel.ClearDevice();
            TgvmCollection.DisposeAddin -= RebuildConfig;
            TgvmCollection.RebuildConfig();
        }


        public IDateTimeRange InsertControl()
        {
            // Returns the collector's range without copying it into ho, unlike ResolveWindow.
            if (!HasCollector) throw new Exception("SyntaxHandle does not have a detected collector");
            return _collector.GetDataTemporals();
        }

        /// <summary>
        /// Without a collector this is DateTime.MinValue.
        /// </summary>
        public DateTime FirstStartedAt => _collector?.FirstStartedAt ?? new DateTime();

        /// <summary>
        /// A null collector throws. An uninitialized collector takes this handle's stored
        /// configuration ID and interval. Otherwise the handle adopts the collector's
        /// configuration, interval and hub sentinel ID. Then it forces live scrolling in
        /// currentFilter mode, attaches, and searches at the focus edge.
        /// </summary>
        public void ExtractBitmap(ICollector collector)
        {
            if (collector == null)
                throw new Exception();

            if (collector.GetStatus() == CollectorStatus.Uninitialized)
            {
                collector.SetConfiguration(QuoteDirectory());
                collector.SetTraceInterval(PublishAssembly());
            }
            else
            {
                AllocateDirectory(collector.GetConfigurationID());
                DisposeAddin(collector.GetTraceInterval());
                // Raises SortComponent only when the hub sentinel ID actually changes.
                ListMenuItem(collector.HubSentinelID);
            }

            ho.IsLiveScrolling = true;
            ho.InteractionMode = ControlFactory.ToolbarQueue.currentFilter;

            ResolveWindow(collector);

            TraceGraphViewModel.SearchAssistant(ho.FocusRightTime);
            TraceGraphViewModel.DisposeAddin();
        }

        public void DisableActivator(int hostID)
        {
            _collector.ReResolveDnsName(hostID);
        }

        public void SaveNode(IHost host, string name)
        {
            _collector.RenameHost(host.HostID, name);
        }

        // For TraceGraphViewModel
        private IHost GetTargetHost()
        {
            // Throws when no collector is attached, whereas the TargetHost property returns null
            // then.
            return _collector.TargetHost;
        }

        private bool HostHasTimeGraph(IHost host)
        {
            return TgvmCollection.ChangePath(host);
        }

        private void OnTraceGraphError(Exception ex)
        {
            RebuildConfig(ex);
        }
        private void OnTimeGraphCollectionError(Exception ex)
        {
            RebuildConfig(ex);
        }


        #endregion


        #region Event handlers

        /// <summary>
        /// Signature of DetachConfig, which the IsVisible setter raises with the new visibility.
        /// </summary>
        public delegate void ConditionStream(bool isVisible);
        public event ConditionStream DetachConfig;
        public event TemplateCollection OrderEmulator;
        public event FileLoader FormatComponent;
        public event Action<string> UncheckPage;
        public event AspectList SaveMethod;
        public event DeviceStream ShowCommand;
        public event Action<IConfigurationChangedArgs> BatchBuildRegistry;
        public event PackageCollection TestBuilder;
        public event Action DisconnectPartition;
        public event Action SortComponent;
        #endregion


        #region Public Properties

        private MenuInfo _tgvmCollection;
        /// <summary>
        /// Set once in the constructor; the protected setter allows derived classes to replace it.
        /// </summary>
        public override MenuInfo TgvmCollection
        {
            get { return _tgvmCollection; }
            protected set { _tgvmCollection = value; }
        }

        /// <summary>
        /// Starts visible.
        /// </summary>
        private bool _isVisible = true;
        public bool IsVisible
        { 
            get { return _isVisible; }
            set 
            {
                // Setting the current value does nothing and raises no event.
                if (_isVisible == value) return;

                _isVisible = value;

                // Hiding records whether live scrolling was on. Showing turns it back on only if
                // it was on, and never turns it off.
                if (value)
                {
                    if (_resumeLiveScrolling) ho.IsLiveScrolling = true;
                }
                else _resumeLiveScrolling = ho.IsLiveScrolling;

                var ev = DetachConfig;
                if (ev != null) ev(_isVisible);
            }
        }

        private VectorInfo _uiThreadRunner;
        public VectorInfo UIThreadRunner
        {
            get { return _uiThreadRunner; }
            private set { _uiThreadRunner = value; }
        }

        public IHost TargetHost => _collector?.TargetHost;

        public IPAddress TargetIP => _collector?.TargetHost.IPAddress;

        public string OriginalTarget => _collector?.OriginalTarget;

        public event Action<SessionPersistenceMode> FindControl;

        private ICollector _collector;
        private bool HasCollector => _collector != null;
        
        /// <summary>
        /// Reports Uninitialized when no collector is attached.
        /// </summary>
        public CollectorStatus Status => _collector?.GetStatus() ?? CollectorStatus.Uninitialized;

        public string ExtractView() => _collector?.GetConfigurationName();
        


        /// <summary>
        /// Returns null rather than a task when no collector is attached.
        /// </summary>
        public Task<string> Select() => _collector?.GetConfigurationNameAsync();


        /// <summary>
        /// False without a collector, so IsIdle is true then.
        /// </summary>
        public bool IsRunning => _collector?.GetStatus() == CollectorStatus.Running;

        public bool IsIdle => !IsRunning;

        /// <summary>
        /// False when there is no target IP.
        /// </summary>
        public bool TargetIsIPV6 => TargetIP?.AddressFamily == AddressFamily.InterNetworkV6;

        /// <summary>
        /// The ID is stored even without a collector. ResolveWindow later replaces it with the
        /// collector's own ID, and ExtractBitmap pushes it only into uninitialized collectors.
        /// </summary>
        public override void AllocateDirectory(string configurationID)
        {
            _configurationID = configurationID;
            if (HasCollector)
                _collector.SetConfiguration(configurationID);
        }

        public override TimeSpan PublishAssembly()
        {
            return _traceInterval;
        }

        public override void DisposeAddin(TimeSpan interval)
        {
            _traceInterval = interval;
            if (HasCollector)
                _collector.SetTraceInterval(interval);
        }

        /// <summary>
        /// With a collector, the mode is awaited on it first. The mode is then stored as both
        /// cached and pending, and the pending copy is applied to the next collector ResolveWindow
        /// attaches.
        /// </summary>
        public async Task OpenProject(SessionPersistenceMode mode)
        {
            if (HasCollector)
                await _collector.SetPersistenceMode(mode);

            CachedPersistentMode = _pendingPersistenceMode = mode;
        }

        public string CollectorID => _collector?.CollectorID;

        public ICollector Collector => _collector;

        /// <summary>
        /// With a collector, its mode is fetched and cached. Without one, the pending mode is
        /// returned (null if none) and the cache is left unchanged.
        /// </summary>
        public async Task<SessionPersistenceMode?> ListMemory()
        {
            if (_collector != null)
            {
                var s = await _collector.GetPersistenceModeAsync();
                CachedPersistentMode = new SessionPersistenceMode?(s);
                return CachedPersistentMode;
            }
            return _pendingPersistenceMode;
        }

        public SessionPersistenceMode? CachedPersistentMode
        {
            get => _cachedPersistentMode;
            private set => _cachedPersistentMode = value;
        }

        public override string QuoteDirectory()
        {
            return _configurationID;
        }

        /// <summary>
        /// Wraps _agentHubID, which starts at -1, so LoadDeployment returns -1 until ListMenuItem
        /// receives a different value.
        /// </summary>
        private long _lastAgentHubID
        {
            get => _agentHubID;
            set => _agentHubID = value;
        }

        public long LoadDeployment()
        {
            return _lastAgentHubID;
        }

        public void ListMenuItem(long hubSentinelID)
        {
            if (_lastAgentHubID != hubSentinelID)
            {
                _lastAgentHubID = hubSentinelID;
                var ev = SortComponent;
                ev?.Invoke();
            }
        }

        public string SessionID => _collector?.SessionID;

        /// <summary>
        /// Needs an attached collector.
        /// </summary>
        public bool AllocateContext()
        {
            return _collector.HasBeenPersisted();
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Written only when the handle is hidden, and read when it is shown again.
        /// </summary>
        private bool _resumeLiveScrolling;
        private SessionPersistenceMode? _pendingPersistenceMode;

        private System.TimeSpan _traceInterval;

        private string _configurationID;

        private ConnectionInfo _traceGraphViewModel;

        public ConnectionInfo TraceGraphViewModel
        {
            get { return _traceGraphViewModel; }
            private set { _traceGraphViewModel = value; }
        }
        #endregion

        #region Events
        public event System.Action<IHost> DeleteStub;
        
        private System.Nullable<SessionPersistenceMode> _cachedPersistentMode;
        private long _agentHubID = -1;
        #endregion
    }
}
