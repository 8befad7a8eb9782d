using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;
using CoreLib;
using Remoting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Seldevel.Controller
{
    [ConstructClass(Remoting.ConstructType.Client)]
    public class CollectorProxy : Remotable, ICollector, IRemoteCollector
    {
        public CollectorProxy() { }

        public static implicit operator CollectorProxy(ComponentConverter collector)
        {
            CollectorProxy license = new CollectorProxy()
            {
                CollectorID = collector.CollectorID,
                TargetHostID = collector.ClearAssistant?.HostID ?? 0,
                SessionID = collector.SessionID,
                OriginalTarget = collector.OriginalTarget,
                FirstStartedAt = collector.FirstStartedAt,
                SentinelID = collector.SentinelID,
                HubSentinelID = collector.HubSentinelID
            };
            return license;
        }

        public static implicit operator ComponentConverter(CollectorProxy license)
        {
            return null;
        }

        #region Transport Wrapper
        public string CollectorID
        {
            get { return ContractID; }
            set { ContractID = value; }
        }

        private string _SentinelID;
        public string SentinelID
        {
            get { return _SentinelID; }
            set { _SentinelID = value; }
        }

        private long _HubSentinelID;
        public long HubSentinelID
        {
            get { return _HubSentinelID; }
            set { _HubSentinelID = value; }
        }
        #endregion

        private CollectorStatus? _Status;

        public void FormatComponent(CollectorStatus status)
        {
            _Status = status;

            if (status == CollectorStatus.Running && FirstStartedAt == default(DateTime))
            {
                FirstStartedAt = GetDataTemporals().Start;
            }
        }

        public override void Dispose()
        {
            _Status = CollectorStatus.Closed;
            base.Dispose();
        }

        #region ICollector
        private DateTime _FirstStartedAt;
        public DateTime FirstStartedAt
        {
            get { return _FirstStartedAt; }
            set { _FirstStartedAt = value; }
        }

        private int _TargetHostID;
        public int TargetHostID
        {
            get { return _TargetHostID; }
            set { _TargetHostID = value; }
        }

        private string _SessionID;
        public string SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }

        private string _ConfigurationID;
        public string ConfigurationID
        {
            get { return _ConfigurationID; }
            set { _ConfigurationID = value; }
        }

        private string _OriginalTarget;
        public string OriginalTarget
        {
            get { return _OriginalTarget; }
            set { _OriginalTarget = value; }
        }

        private readonly TimeSpan _TraceInterval;
        public TimeSpan TraceInterval
        {
            get { return _TraceInterval; }
        }

        private IHost _TargetHost;
        public IHost TargetHost
        {
            get
            {
                if (_TargetHost == null)
                {
                    _TargetHost = GetTargetHost();
                    _TargetHost = GetHost(_TargetHost.HostID);
                }
                return _TargetHost;
            }
        }

        public event AspectList TargetHostChanged
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(53050)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(53050)); }
        }

        public event StubLayout HostHasAlertChanged
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(60518)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60518)); }
        }

        public event XmlFileContext PersistenceModeChanged
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(60557)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60557)); }
        }

        public event ActivatorDesigner DynamicDnsModeChanged
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(60602)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60602)); }
        }

        public event TemplateCollection HostNameChanged
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(60645)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60645)); }
        }

        public event DeviceStream TraceHopEvent
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(53271)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(53271)); }
        }

        private ConcurrentDictionary<FileLoader, object> __StatusChanged = new ConcurrentDictionary<FileLoader, object>();
        public event FileLoader StatusChanged
        {
            add { __StatusChanged.TryAdd(value, this); base.SubscribeEvent(value, SymbolList.QuoteDirectory(60676)); }
            remove { object o; __StatusChanged.TryRemove(value, out o); base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60676)); }
        }

        public event AspectOptions CommentsChanged
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(60703)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60703)); }
        }

        public event MemoryEventArgs ConfigurationChanged
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(60734)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60734)); }
        }

        public event PackageCollection TraceIntervalChanged
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(60775)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60775)); }
        }

        public event Action<String> UINotice
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(60816)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(60816)); }
        }

        public event Action LoadUnLoadCollectors
        {
            add { base.SubscribeEvent(value); }
            remove { base.UnsubscribeEvent(value); }
        }

        /// <summary>
        /// Drops the hosts read so far, so they are read again from the collector.
        /// </summary>
        public void RebuildToolbox()
        {
            lock (_Hosts)
                _Hosts.Clear();
        }

        private Dictionary<int, IHost> _Hosts = new Dictionary<int, IHost>();
        private bool _HandlingHostNameResolutionArgs;

        private void OnHostNameChanged(IHostNameResolutionArgs args)
        {
            IHost host;
            if (_Hosts.TryGetValue(args.HostID, out host))
            {
                host.AliasName = args.AliasName;
                host.HostName = args.HostName;
            }
        }

        public void ShowCommand(TimeSpan timeSpan)
        {
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(60833)), new object[] { timeSpan });
        }

        public Task SetPersistenceMode(SessionPersistenceMode newMode) 
        {
            return DoRemoteFunctionAsync(GetMemberName(SymbolList.QuoteDirectory(60909)), new object[] { newMode });
        }

        public void SetDynamicDnsMode(DynamicDnsMode newMode) 
        {
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(60946)), new object[] { newMode });
        }

        public CollectorStatus Pause()
        {
            _Status = CollectorStatus.Paused;
            return DoRemoteFunction<CollectorStatus>(GetMemberName(SymbolList.QuoteDirectory(61003)));
        }

        public Task<CollectorStatus> PauseAsync()
        {
            _Status = CollectorStatus.Paused;
            return DoRemoteFunctionAsync<CollectorStatus>(GetMemberName(SymbolList.QuoteDirectory(61014)));
        }

        public CollectorStatus AdminAppropriation(bool disable)
        {
            return DoRemoteFunction<CollectorStatus>(GetMemberName(SymbolList.QuoteDirectory(61035)), new object[] { disable });
        }

        public IHost GetTargetHost() 
        {
            return DoRemoteFunction<IHost>(GetMemberName(SymbolList.QuoteDirectory(61072)));
        }

        private bool IsConnectionLost(Exception exception)
        {
            bool disposed = DatabaseSite.QuoteDirectory(exception) || EmulatorDesigner.QuoteDirectory<ServiceNotFoundException>(exception);
            if (disposed)
                _Status = CollectorStatus.Closed;
            return disposed;
        }

        public CollectorStatus Start()
        {
            return DoRemoteFunction<CollectorStatus>(GetMemberName());
        }

        public CollectorStatus Close(bool allCollectorsClosing)
        {
            return DoRemoteFunction<CollectorStatus>(GetMemberName(), new object[] { allCollectorsClosing });
        }

        public CollectorStatus GetStatus()
        {
            return DoRemoteFunction<CollectorStatus>(GetMemberName());
        }

        public Task<CollectorStatus> GetStatusAsync()
        {
            return DoRemoteFunctionAsync<CollectorStatus>(GetMemberName());
        }

        public SessionPersistenceMode GetPersistenceMode()
        {
            return DoRemoteFunction<SessionPersistenceMode>(GetMemberName());
        }

        public Task<SessionPersistenceMode> GetPersistenceModeAsync()
        {
            return DoRemoteFunctionAsync<SessionPersistenceMode>(GetMemberName());
        }

        public string GetConfigurationID()
        {
            return DoRemoteFunction<string>(GetMemberName());
        }

        public Task<string> GetConfigurationIDAsync()
        {
            return DoRemoteFunctionAsync<string>(GetMemberName());
        }

        public TimeSpan GetTraceInterval()
        {
            return DoRemoteFunction<TimeSpan>(GetMemberName());
        }

        public bool HostHasAlert(int hostID)
        {
            return DoRemoteFunction<bool>(GetMemberName(), new object[] { hostID });
        }

        public IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
        {
            return DoRemoteFunction<IRouteHostStats>(GetMemberName(), new object[] { hostIDs, startDatime, endDatime, StatDefIDs });
        }

        public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
        {
            return DoRemoteFunction<IDataPointBuckets>(GetMemberName(), new object[] { hostID, startTime, endTime, ticksPerPoint, includeJitter });
        }

        public IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
        {
            return DoRemoteFunction<IRouteHostStats>(GetMemberName(SymbolList.QuoteDirectory(61144)), new object[] { startDatime, endDatime, StatDefIDs });
        }

        public IDateTimeRange GetDataTemporals() 
        {
            return DoRemoteFunction<IDateTimeRange>(GetMemberName(SymbolList.QuoteDirectory(61210)));
        }

        public void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad)
        {
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(61243)), new object[] { startTime, endTime, extraSamplesBefore, maxSamplesToLoad });
        }

        public float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime)
        {
            return DoRemoteFunction<float>(GetMemberName(SymbolList.QuoteDirectory(61290)), new object[] { startTime, endTime });
        }

        public string GetConfigurationName()
        {
            return DoRemoteFunction<string>(GetMemberName(SymbolList.QuoteDirectory(61345)));
        }

        public Task<string> GetConfigurationNameAsync()
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(SymbolList.QuoteDirectory(61386)));
        }

        public void SetConfiguration(string configID)
        {
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(61521)), new object[] { configID });
        }

        public Task<TimeSpan> GetTraceIntervalAsync()
        {
            return DoRemoteFunctionAsync<TimeSpan>(GetMemberName(SymbolList.QuoteDirectory(61554)));
        }

        public void SetTraceInterval(TimeSpan interval)
        {
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(61630)), new object[] { interval });
        }

        public string GetSentinelName() 
        {
            return DoRemoteFunction<string>(GetMemberName(SymbolList.QuoteDirectory(61663)));
        }

        public Task<string> GetSentinelNameAsync()
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(SymbolList.QuoteDirectory(61694)));
        }

        public int FindHostByIP(IPAddress ip) 
        {
            return DoRemoteFunction<int>(GetMemberName(SymbolList.QuoteDirectory(61735)), new object[] { ip });
        }

        public IHost GetHost(int hostID)
        {
            if (!_HandlingHostNameResolutionArgs)
            {
                _HandlingHostNameResolutionArgs = true;
                HostNameChanged += OnHostNameChanged;
            }

            IHost host;
            lock (_Hosts)
            {
                if (_Hosts.TryGetValue(hostID, out host))
                {
                    return host;
                }
            }

            if (_TargetHost != null && _TargetHost.HostID == hostID)
                host = _TargetHost;
            else
                host = DoRemoteFunction<IHost>(GetMemberName(SymbolList.QuoteDirectory(61760)), new object[] { hostID });

            if (host != null)
            {
                lock (_Hosts)
                {
                    IHost _host;
                    if (_Hosts.TryGetValue(hostID, out _host))
                    {
                        host = _host;
                    }
                    else
                    {
                        _Hosts.Add(hostID, host);
                    }
                }
            }
            return host;
        }

        public int BuildCondition()
        {
            return DoRemoteFunction<int>(GetMemberName(SymbolList.QuoteDirectory(61775)));
        }

        public IList<IComment> GetComments()
        {
            return DoRemoteFunction<IList<IComment>>(GetMemberName(SymbolList.QuoteDirectory(61800)));
        }

        public override void SetTransport(IClientTransport transport) 
        {
            base.SetTransport(transport);
        }

        #endregion

        public IComment GetComment(DateTime date, double maxDiffMinutes) 
        {
            return DoRemoteFunction<IComment>(GetMemberName(SymbolList.QuoteDirectory(61823)), new object[] { date, maxDiffMinutes });
        }

        public IComment UpdateComment(IComment comment, CommentAction action)
        {
            return DoRemoteFunction<IComment>(GetMemberName(SymbolList.QuoteDirectory(61844)), new object[] { comment, action });
        }

        public bool HasBeenPersisted() 
        {
            return DoRemoteFunction<bool>(GetMemberName(SymbolList.QuoteDirectory(61871)));
        }

        public IHost[] GetHosts(int[] hostIDs) 
        {
            List<IHost> hosts = new List<IHost>();

            foreach (int hostID in hostIDs)
            {
                hosts.Add(GetHost(hostID));
            }
            return hosts.ToArray();
        }

        private Dictionary<int, IHostEvents> _TargetHostEvents = new Dictionary<int, IHostEvents>();
        public IHostEvents GetHostEvents(int hostID) 
        {
            IHostEvents hostEvents;
            if (!_TargetHostEvents.TryGetValue(hostID, out hostEvents))
            {
                hostEvents = DoRemoteFunction<IHostEvents>(GetMemberName(SymbolList.QuoteDirectory(61904)), new object[] { hostID });
                if (hostEvents != null)
                    _TargetHostEvents.Add(hostID, hostEvents);
            }
            
            return hostEvents;
        }

        public void ReResolveDnsName(int hostID) 
        {
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(61931)), new object[] { hostID });
        }

        public void RenameHost(int hostID, String name)
        {
            IHost targetHost;
            if (_Hosts.TryGetValue(hostID, out targetHost))
            {
                targetHost.AliasName = name;
            }
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(61964)), new object[] { hostID, name });
        }

        public string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
        {
            return DoRemoteFunction<String>(GetMemberName(SymbolList.QuoteDirectory(61985)), new object[] { wideFormat, dateFormat, focusDateStart, focusDateEnd });
        }

        /// <summary>set has alert flag on given host</summary>
        /// <param name="hostID">host to set</param>
        /// <param name="hasAlert">flag</param>
        public void SetHostHasAlert(int hostID, bool hasAlert)
        {
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(62010)), new object[] { hostID, hasAlert });
        }

        private Dictionary<int, bool> _HostsWithEvents = new Dictionary<int, bool>();

        private void OnHostHasAlertChanged(IHostHasAlertChangedArgs args)
        {
            _HostsWithEvents[args.HostID] = args.HasAlert;
        }

        public void PersistEntities(string progressLoaderID) 
        {
            DoRemoteFunction(GetMemberName(SymbolList.QuoteDirectory(62066)), new object[] { progressLoaderID });
        }

        public bool RequiresEntireDataAggregation() 
        {
            return DoRemoteFunction<bool>(GetMemberName(SymbolList.QuoteDirectory(62097)));
        }
    }
}
