using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// The collector: one trace session to one target. It holds the session's hosts and samples,
    /// runs its ControlSerializer on the engine's schedule and answers the queries on them.
    /// </summary>
    [HasSurrogateType(typeof(CollectorProxy))]
    public partial class ComponentConverter : RemotableService, ICollector
    {
        /// <summary>
        /// A request that samples from LoadedTo on be kept in memory.
        /// </summary>
        public class LoadRequest
        {
            public DateTime DateRequested;
            public DateTime LoadedTo;
        }

        public class HostNameResolutionArgs : IHostNameResolutionArgs
        {
            public string CollectorID { get; set; }
            public int HostID { get; set; }
            public string HostName { get; set; }
            public string AliasName { get; set; }
        }

        /// <summary>
        /// Data points of one host: per bucket its start, average latency, jitter and counts.
        /// </summary>
        public class DataPointBuckets : IDataPointBuckets
        {
            public DateTime[] Times;
            public float[] Latencies;
            public float[] Jitters;
            public int[] TotalCounts;
            public int[] LostCounts;
        }

        readonly StreamLoader server;
        readonly AspectLoader aspectLoader;
        readonly ControlSerializer tracer;
        readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        readonly HashSet<int> hostsWithAlert = new HashSet<int>();
        readonly ConcurrentDictionary<int, StoreInfo> hostEvents = new ConcurrentDictionary<int, StoreInfo>();
        CollectorStatus status = CollectorStatus.Uninitialized;
        TimeSpan traceInterval;
        ControlContext aggregationContext;

        public ComponentConverter(StreamLoader server, AspectLoader aspectLoader, IServerTransport transport, CollectorMode mode, string sessionID, long hubSessionID)
            : base(transport, nameof(ICollector), false)
        {
            this.server = server;
            this.aspectLoader = aspectLoader;
            CollectorMode = mode;
            SessionID = string.IsNullOrEmpty(sessionID) ? Guid.NewGuid().ToString() : sessionID;
            DisposeAddin = new ResourceProvider { SessionID = SessionID, HubSessionID = hubSessionID, CollectorMode = mode };
            Hosts.HostAdded += host => DisconnectImage?.Invoke(this, host);
            Hosts.HostNameResolved += host => OnHostNameChanged(host);
            tracer = new ControlSerializer(Entities, Hosts, buildLightList, aspectLoader, CollectorID, RebuildConfig,
                () => traceInterval, () => status, () => Settings, cancellation.Token);
            tracer.DeviceStream = OnTraceHop;
            tracer.ViewTaskbar = args => SaveMethod?.Invoke(args);
            tracer.QuoteDirectory += exception => BatchBuildRegistry?.Invoke(exception);
        }

        #region State

        public string CollectorID => ContractID;

        public string SessionID { get; private set; }

        public string SentinelID { get; set; }

        public long HubSentinelID { get; set; }

        public string MagnetoID { get; set; }

        /// <summary>
        /// The collector's mode.
        /// </summary>
        public CollectorMode CollectorMode { get; }

        public Hosts Hosts { get; } = new Hosts();

        public MenuItemService Entities { get; } = new MenuItemService();

        /// <summary>
        /// The routes known to the tracer, most recently used last.
        /// </summary>
        public List<SolutionConverter> buildLightList { get; } = new List<SolutionConverter>();

        /// <summary>
        /// The sample ranges clients asked to keep loaded.
        /// </summary>
        public List<LoadRequest> sAddinPostErrorQueue { get; } = new List<LoadRequest>();

        /// <summary>
        /// The session's persistence; an in-memory one until a saved session is attached.
        /// </summary>
        public ActionQueue DisposeAddin { get; private set; }

        public ResourceType AggregateRequests { get; set; }

        public bool EntireDataAggregationRequired => aggregationContext == null;

        /// <summary>
        /// The DNS resolver hosts get their names from.
        /// </summary>
        public BuilderToken RebuildConfig => server?.DnsResolver;

        /// <summary>
        /// The target host.
        /// </summary>
        public SymbolEditor ClearAssistant => Hosts.TargetHost;

        public IHost TargetHost => Hosts.TargetHost;

        public string OriginalTarget => DisposeAddin.OriginalTarget;

        public DateTime FirstStartedAt { get; private set; }

        public CollectorStatus Status => status;

        /// <summary>
        /// True once the collector is closed.
        /// </summary>
        public bool ChangeDomain => status == CollectorStatus.Closed;

        public string ConfigurationID { get; private set; }

        public Seldevel.Controller.CollectorSettings Settings { get; private set; } = new Seldevel.Controller.CollectorSettings();

        public TimeSpan TraceInterval
        {
            get { return traceInterval; }
            set
            {
                traceInterval = value;
                TraceIntervalChanged?.Invoke(new TraceIntervalChangedArgs { CollectorID = CollectorID, Interval = value });
            }
        }

        /// <summary>
        /// The session ID.
        /// </summary>
        public string BuildCondition()
        {
            return SessionID;
        }

        #endregion

        #region Events

        public event StubLayout HostHasAlertChanged;
        public event DeviceStream TraceHopEvent;
        public event FileLoader StatusChanged;
        public event XmlFileContext PersistenceModeChanged;
        public event ActivatorDesigner DynamicDnsModeChanged;
        public event AspectOptions CommentsChanged;
        public event TemplateCollection HostNameChanged;
        public event MemoryEventArgs ConfigurationChanged;
        public event PackageCollection TraceIntervalChanged;
        public event AspectList TargetHostChanged;
        public event Action<string> UINotice;
        /// <summary>
        /// Samples were loaded into the session or dropped from it.
        /// </summary>
        public event Action LoadUnLoadCollectors;

        /// <summary>
        /// Status changes, with the collector, for the engine.
        /// </summary>
        public event Action<ICollectorStatusEventArgs, ComponentConverter> FindConfig;

        /// <summary>
        /// A next trace started.
        /// </summary>
        public event Icon SaveMethod;

        /// <summary>
        /// A trace completed; raised for its target hop.
        /// </summary>
        public event DeviceStream TraceCompleteEvent;

        /// <summary>
        /// Errors of the tracer.
        /// </summary>
        public event Action<Exception> BatchBuildRegistry;

        /// <summary>
        /// Errors of the packet generators for this collector.
        /// </summary>
        public event Action<Exception> ChangeAssembly;

        /// <summary>
        /// A trace found a host that was not known before.
        /// </summary>
        public event Action<ComponentConverter, SymbolEditor> DisconnectImage;

        void OnTraceHop(ITraceEventArgs args)
        {
            TraceHopEvent?.Invoke(args);
            if (hostEvents.TryGetValue(args.HostID, out StoreInfo events))
                events.PublishAssembly(args);
            if (args.TraceComplete && args.HostID == Hosts.TargetHost?.HostID)
                TraceCompleteEvent?.Invoke(args);
        }

        void OnHostNameChanged(SymbolEditor host)
        {
            var args = new HostNameResolutionArgs { CollectorID = CollectorID, HostID = host.HostID, HostName = host.HostName, AliasName = host.AliasName };
            HostNameChanged?.Invoke(args);
            if (hostEvents.TryGetValue(host.HostID, out StoreInfo events))
                events.DisposeAddin(args);
        }

        /// <summary>
        /// Shows the message to the user; false when nobody listens.
        /// </summary>
        public bool ClearDevice(string message)
        {
            Action<string> handler = UINotice;
            if (handler == null)
                return false;
            handler(message);
            return true;
        }

        #endregion

        #region Setup

        /// <summary>
        /// Sets the target: the address given, else the description as an address, else the
        /// description resolved by name (an IPv4 address first, else IPv6). A name that does not
        /// resolve throws the resolver's error.
        /// </summary>
        public void NavigateContext(string targetDescription, IPAddress targetIP, string targetHostname)
        {
            if (targetIP == null && !IPAddress.TryParse(targetDescription, out targetIP))
            {
                targetIP = RebuildConfig.AllocateDirectory(targetDescription, AddressFamily.InterNetwork).FirstOrDefault()
                    ?? RebuildConfig.AllocateDirectory(targetDescription, AddressFamily.InterNetworkV6).First();
                targetHostname = targetHostname ?? targetDescription;
            }
            Hosts.SetTargetHost(new SymbolEditor(1, targetHostname ?? string.Empty, targetIP, string.Empty));
            TargetHostChanged?.Invoke(new TargetHostChangedArgs { CollectorID = CollectorID, HostID = 1, IPAddress = targetIP });
            if (string.IsNullOrEmpty(targetHostname) && RebuildConfig != null)
                Task.Run(() => Hosts.ResolveHostName(RebuildConfig, Hosts.TargetHost));
        }

        /// <summary>
        /// Attaches the session's persistence; null keeps the in-memory one.
        /// </summary>
        public void ViewOutline(ActionQueue persistence)
        {
            if (persistence == null)
                return;
            persistence.OriginalTarget = persistence.OriginalTarget ?? DisposeAddin.OriginalTarget;
            DisposeAddin = persistence;
        }

        /// <summary>
        /// Attaches a saved session: its persistence, its hosts and its target.
        /// </summary>
        public void DetachPackage(ActionQueue persistence)
        {
            DisposeAddin = persistence;
            SessionID = persistence.SessionID;
            persistence.ReplacePlugin(Hosts);
            if (Hosts.GetHostByHostID(1) != null)
                Hosts.SetTargetHost(Hosts.GetHostByHostID(1));
            SetStatus(CollectorStatus.Paused, CollectorAction.Initialized);
        }

        /// <summary>
        /// The session's sample aggregation context.
        /// </summary>
        public void PublishEditor(ControlContext context)
        {
            aggregationContext = context;
        }

        public void SetConfiguration(string configID)
        {
            var configuration = server.SettingStorage.GetServerConfiguration(configID);
            ConfigurationID = configuration?.ID ?? configID;
            if (configuration?.Engine != null)
                Settings = configuration.Engine;
            ConfigurationChanged?.Invoke(new ConfigurationChangedArgs { CollectorID = CollectorID, ConfigurationID = ConfigurationID, ConfigurationName = configuration?.Name });
        }

        public string GetConfigurationID() => ConfigurationID;

        public Task<string> GetConfigurationIDAsync() => Task.FromResult(ConfigurationID);

        public string GetConfigurationName() => server.SettingStorage.GetServerConfiguration(ConfigurationID)?.Name;

        public Task<string> GetConfigurationNameAsync() => Task.FromResult(GetConfigurationName());

        /// <summary>
        /// A zero or negative interval keeps the current one, as where a trace is made.
        /// </summary>
        public void SetTraceInterval(TimeSpan interval)
        {
            if (interval > TimeSpan.Zero)
                TraceInterval = interval;
        }

        public TimeSpan GetTraceInterval() => traceInterval;

        public Task<TimeSpan> GetTraceIntervalAsync() => Task.FromResult(traceInterval);

        #endregion

        #region Control

        void SetStatus(CollectorStatus newStatus, CollectorAction action, bool firstTimeStarted = false)
        {
            status = newStatus;
            var args = new CollectorStatusEventArgs { CollectorID = CollectorID, Action = action, NewStatus = newStatus, FirstTimeStarted = firstTimeStarted };
            StatusChanged?.Invoke(args);
            FindConfig?.Invoke(args, this);
        }

        /// <summary>
        /// Starts tracing now and then once per trace interval.
        /// </summary>
        public CollectorStatus Start()
        {
            if (status == CollectorStatus.Running || status == CollectorStatus.Closed)
                return status;
            bool first = FirstStartedAt == default(DateTime);
            if (first)
                FirstStartedAt = DateTime.UtcNow;
            aspectLoader.AddTracer(CollectorID, tracer, exception => ChangeAssembly?.Invoke(exception));
            SetStatus(CollectorStatus.Running, CollectorAction.Started, first);
            aspectLoader.DisposeAddin(tracer.TestDeployment(true));
            return status;
        }

        /// <summary>
        /// Stops starting traces; answers to probes already out still come in.
        /// </summary>
        public CollectorStatus Pause()
        {
            if (status != CollectorStatus.Running)
                return status;
            aspectLoader.CancelSchedule(CollectorID);
            SetStatus(CollectorStatus.Paused, CollectorAction.Paused);
            return status;
        }

        public Task<CollectorStatus> PauseAsync() => Task.FromResult(Pause());

        /// <summary>
        /// An administrator takes the collector over (paused as AdminPaused) or hands it back.
        /// </summary>
        public CollectorStatus AdminAppropriation(bool disable)
        {
            if (!disable)
                return status == CollectorStatus.AdminPaused ? Start() : status;
            aspectLoader.CancelSchedule(CollectorID);
            SetStatus(CollectorStatus.AdminPaused, CollectorAction.Paused);
            return status;
        }

        /// <summary>
        /// Stops tracing for good and leaves the transport.
        /// </summary>
        public CollectorStatus Close(bool allCollectorsClosing)
        {
            if (status == CollectorStatus.Closed)
                return status;
            tracer.DisposeAddin();
            aspectLoader.RemoveTracer(CollectorID);
            cancellation.Cancel();
            SetStatus(CollectorStatus.Closed, CollectorAction.Closed);
            foreach (StoreInfo events in hostEvents.Values)
                events.Dispose();
            Dispose();
            return status;
        }

        public CollectorStatus GetStatus() => status;

        public Task<CollectorStatus> GetStatusAsync() => Task.FromResult(status);

        public string GetSentinelName() => SentinelID ?? string.Empty;

        public Task<string> GetSentinelNameAsync() => Task.FromResult(GetSentinelName());

        public bool RequiresEntireDataAggregation() => EntireDataAggregationRequired;

        public SessionPersistenceMode GetPersistenceMode() => DisposeAddin.PersistenceMode;

        public Task<SessionPersistenceMode> GetPersistenceModeAsync() => Task.FromResult(GetPersistenceMode());

        public Task SetPersistenceMode(SessionPersistenceMode newMode)
        {
            SessionPersistenceMode oldMode = DisposeAddin.PersistenceMode;
            DisposeAddin.ChangePath(newMode);
            PersistenceModeChanged?.Invoke(new SessionPersistenceModeChangedEventArgs { OldMode = oldMode, NewMode = newMode });
            return Task.CompletedTask;
        }

        public void SetDynamicDnsMode(DynamicDnsMode newMode)
        {
            DynamicDnsMode oldMode = DisposeAddin.DynamicDnsMode;
            DisposeAddin.RegisterMenu(newMode);
            DynamicDnsModeChanged?.Invoke(new SessionDynamicDnsModeChangedEventArgs { OldMode = oldMode, NewMode = newMode });
        }

        public bool HasBeenPersisted() => DisposeAddin.DbID > 0;

        public void PersistEntities(string progressLoaderID)
        {
            lock (Entities)
                DisposeAddin.DisconnectImage(Entities, Hosts, null);
        }

        #endregion

        #region Hosts

        public IHost GetTargetHost() => Hosts.TargetHost;

        public IHost GetHost(int hostID) => Hosts.GetHostByHostID(hostID);

        public int FindHostByIP(IPAddress ip) => Hosts.FindHostByIP(ip)?.HostID ?? -1;

        public IHost[] GetHosts(int[] hostIDs) => hostIDs.Select(id => (IHost)Hosts.GetHostByHostID(id)).ToArray();

        public bool HostHasAlert(int hostID)
        {
            lock (hostsWithAlert) return hostsWithAlert.Contains(hostID);
        }

        public void SetHostHasAlert(int hostID, bool hasAlert)
        {
            lock (hostsWithAlert)
            {
                if (hasAlert ? !hostsWithAlert.Add(hostID) : !hostsWithAlert.Remove(hostID))
                    return;
            }
            HostHasAlertChanged?.Invoke(new HostHasAlertChangedArgs { HostID = hostID, HasAlert = hasAlert });
        }

        /// <summary>
        /// The host's own events: its hops and its name changes.
        /// </summary>
        public IHostEvents GetHostEvents(int hostID)
        {
            return hostEvents.GetOrAdd(hostID, id => new StoreInfo(id, Transport));
        }

        public void ReResolveDnsName(int hostID)
        {
            SymbolEditor host = Hosts.GetHostByHostID(hostID);
            if (host != null && RebuildConfig != null)
                Task.Run(() => Hosts.ResolveHostName(RebuildConfig, host));
        }

        public void RenameHost(int hostID, string newName)
        {
            SymbolEditor host = Hosts.GetHostByHostID(hostID);
            host.AliasName = newName;
            host.UpdateNumber++;
            DisposeAddin.UpdateNetwork(host);
            OnHostNameChanged(host);
        }

        #endregion

        #region Comments

        public IList<IComment> GetComments()
        {
            return Entities.Comments.TestDeployment(c => true).Cast<IComment>().ToList();
        }

        public IComment UpdateComment(IComment comment, CommentAction action)
        {
            CommandInfo stored;
            lock (Entities.Comments)
            {
                if (action == CommentAction.Add)
                {
                    stored = Entities.Comments.ClearAssistant(comment.Date, comment.Contents);
                }
                else
                {
                    stored = Entities.Comments.FirstOrDefault(c => c.CommentID == ((CommandInfo)comment).CommentID);
                    if (stored == null)
                        return null;
                    if (action == CommentAction.Delete)
                    {
                        Entities.Comments.Remove(stored);
                        stored.Deleted = true;
                    }
                    stored.Contents = comment.Contents;
                    stored.Date = comment.Date;
                    stored.UpdateNumber++;
                }
            }
            DisposeAddin.SaveMethod(stored);
            CommentsChanged?.Invoke(new CommentChangedArgs { Comment = stored, Action = action });
            return stored;
        }

        /// <summary>
        /// The comment nearest the date within maxDiffMinutes; null when there is none.
        /// </summary>
        public IComment GetComment(DateTime date, double maxDiffMinutes)
        {
            return Entities.Comments.TestDeployment(c => Math.Abs((c.Date - date).TotalMinutes) <= maxDiffMinutes)
                .OrderBy(c => Math.Abs((c.Date - date).Ticks)).FirstOrDefault();
        }

        #endregion

        #region Samples and statistics

        /// <summary>
        /// The samples in memory from start to end.
        /// </summary>
        List<PackageService> SamplesIn(DateTime start, DateTime end)
        {
            lock (Entities)
                return Entities.SampleSets.RemoveNode.Where(s => s.TraceDatime >= start && s.TraceDatime <= end).ToList();
        }

        /// <summary>
        /// The newest maxSamples samples, within the range when one is given (its bounds are ticks).
        /// </summary>
        public IEnumerable<PackageService> FindMemory(WindowEventArgs range, int maxSamples)
        {
            List<PackageService> samples = SamplesIn(new DateTime(range.Start, DateTimeKind.Utc), new DateTime(range.End, DateTimeKind.Utc));
            return maxSamples > 0 ? samples.Skip(Math.Max(0, samples.Count - maxSamples)) : samples;
        }

        public IEnumerable<PackageService> FindMemory(int maxSamples)
        {
            return FindMemory(new WindowEventArgs { Start = DateTime.MinValue.Ticks, End = DateTime.MaxValue.Ticks }, maxSamples);
        }

        public IDateTimeRange GetDataTemporals()
        {
            lock (Entities)
            {
                if (Entities.SampleSets.Count == 0)
                    return new DateTimeRange(FirstStartedAt, FirstStartedAt);
                PackageService last = Entities.SampleSets.RemoveNode[Entities.SampleSets.Count - 1];
                return new DateTimeRange(Entities.SampleSets.InsertDisk[0], last.TraceDatime + last.TraceInterval);
            }
        }

        /// <summary>
        /// Keeps the range loaded for a while and asks the persistence for it.
        /// </summary>
        public void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad = int.MaxValue)
        {
            lock (sAddinPostErrorQueue)
                sAddinPostErrorQueue.Add(new LoadRequest { DateRequested = DateTime.UtcNow, LoadedTo = startTime });
            lock (Entities)
                DisposeAddin.LoadVector(Entities, Hosts, startTime, endTime, extraSamplesBefore, maxSamplesToLoad);
            LoadUnLoadCollectors?.Invoke();
        }

        /// <summary>
        /// The host's latencies in the samples, in time order; timeouts and refusals are -1 and -2,
        /// and a target probe the target did not answer is PackageInvoker.aqn: all three count as
        /// lost. Samples in which the host has no latency are left out.
        /// </summary>
        static List<KeyValuePair<PackageService, float>> Latencies(IEnumerable<PackageService> samples, int hostID)
        {
            var result = new List<KeyValuePair<PackageService, float>>();
            foreach (PackageService sample in samples)
            {
                if (!sample.QuoteDirectory.TryGetHop(hostID, out ushort hop))
                    continue;
                float latency;
                lock (sample.HostLatencies)
                    if (!sample.HostLatencies.TryGetValue(hop, out latency))
                        continue;
                if (latency >= 0 || latency == -1 || latency == -2 || PackageInvoker.AllocateDirectory(latency))
                    result.Add(new KeyValuePair<PackageService, float>(sample, latency));
            }
            return result;
        }

        public float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime)
        {
            var good = Latencies(SamplesIn(startTime, endTime), Hosts.TargetHost.HostID).Where(l => l.Value >= 0).ToList();
            return good.Count == 0 ? float.NaN : good.Average(l => l.Value);
        }

        public IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
        {
            List<PackageService> samples = SamplesIn(startDatime, endDatime);
            int[] hostIDs = samples.Count == 0 ? new int[0] : samples[samples.Count - 1].QuoteDirectory.Hosts.GetHostIDs();
            return Stats(samples, hostIDs, StatDefIDs);
        }

        public IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
        {
            return Stats(SamplesIn(startDatime, endDatime), hostIDs, StatDefIDs);
        }

        /// <summary>
        /// One statistics row per host: last latency, jitter (mean change between answers),
        /// average, minimum, maximum, probes sent and probes lost, hop, and the collector's state.
        /// </summary>
        IRouteHostStats Stats(List<PackageService> samples, int[] hostIDs, int[] statDefIDs)
        {
            ConnectionLayout all = server.StatDefs;
            ConnectionLayout defs = all.RebuildConfig(statDefIDs);
            var rows = new List<IRouteHostStat>();
            foreach (int hostID in hostIDs)
            {
                var row = new StubStream(hostID, PartitionContext.currentFilter, defs);
                var latencies = Latencies(samples, hostID);
                var good = latencies.Where(l => l.Value >= 0).Select(l => l.Value).ToList();
                Action<IHostStatDef, object> set = (def, value) => row[defs.ViewOutline(def.StatDefID)] = value;
                set(all.HasAlert, HostHasAlert(hostID));
                set(all.ConfigName, GetConfigurationName() ?? string.Empty);
                set(all.SentinelName, GetSentinelName());
                set(all.CollectorStatus, status);
                set(all.TotalPacketCount, latencies.Count);
                set(all.LostPacketCount, latencies.Count - good.Count);
                if (latencies.Count > 0)
                {
                    set(all.LastLatency, latencies[latencies.Count - 1].Value);
                    latencies[latencies.Count - 1].Key.QuoteDirectory.TryGetHop(hostID, out ushort hop);
                    set(all.HostHopNumber, hop);
                }
                if (good.Count > 0)
                {
                    set(all.Average, good.Average());
                    set(all.Minimum, good.Min());
                    set(all.Maximum, good.Max());
                    set(all.Jitter, good.Count > 1 ? good.Zip(good.Skip(1), (a, b) => Math.Abs(b - a)).Average() : 0f);
                }
                rows.Add(row);
            }
            return new ReferenceLoader { RouteHosts = hostIDs, Stats = rows.ToArray() };
        }

        /// <summary>
        /// The host's samples from startTime to endTime in buckets of ticksPerPoint ticks.
        /// </summary>
        public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
        {
            var latencies = Latencies(SamplesIn(startTime, endTime), hostID);
            var buckets = latencies.GroupBy(l => (l.Key.TraceDatime.Ticks - startTime.Ticks) / ticksPerPoint).OrderBy(g => g.Key).ToList();
            var good = buckets.Select(g => g.Where(l => l.Value >= 0).Select(l => l.Value).ToList()).ToList();
            return new DataPointBuckets
            {
                Times = buckets.Select(g => new DateTime(startTime.Ticks + g.Key * ticksPerPoint, DateTimeKind.Utc)).ToArray(),
                Latencies = good.Select(g => g.Count == 0 ? float.NaN : g.Average()).ToArray(),
                Jitters = includeJitter ? good.Select(g => g.Count > 1 ? g.Zip(g.Skip(1), (a, b) => Math.Abs(b - a)).Average() : 0f).ToArray() : null,
                TotalCounts = buckets.Select(g => g.Count()).ToArray(),
                LostCounts = buckets.Select((g, i) => g.Count() - good[i].Count).ToArray(),
            };
        }

        #endregion
    }
}
