using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MetaUI;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ScriptedDOMPage;
using Seldevel.Settings;

namespace CoreLib
{
    public interface TextFileResolver : IDisposable
    {
        string[] QuoteDirectory(IPAddress address, bool flag);
    }

    public interface ToolbarContext
    {
        IList<IpMacPair> QuoteDirectory();
    }

    public delegate void ToolbarConverter();

    internal sealed class ToolbarDesigner
    {
        internal static IClientTransport currentFilter;
    }

    internal sealed class ToolbarInfo
    {
        internal static object[] currentFilter;
    }

    public delegate ComponentConverter ToolbarInvoker(
        string targetDescription,
        IPAddress targetIP,
        string targetHostname,
        string configID,
        TimeSpan traceInterval,
        string newSessionID,
        long hubSessionID,
        CollectorMode mode,
        string magnetoID,
        string sentinelID,
        long hubSentinelID,
        bool autoStart);

    internal sealed class ToolbarSettings
    {
        internal static PcitureScope currentFilter;
    }

    internal sealed class ToolboxEditor
    {
        internal static Process currentFilter;
    }

    internal sealed class ToolboxInfo
    {
        internal static LayoutInfo currentFilter;
    }

    internal sealed class ToolboxSite
    {
        internal static SqliteCommand currentFilter;
    }

    internal sealed class ToolboxStream
    {
        internal static IEnumerator<BatchUpdateMessage> currentFilter;
    }

    internal sealed class ToolboxType
    {
        internal static List<int> currentFilter;
    }

    internal sealed class TreeNodeDictionary
    {
        internal static PackageService currentFilter;
    }

    internal sealed class TreeNodeSite
    {
        internal static ControlHtmlElement currentFilter;
    }

    internal sealed class VectorDesigner
    {
        internal static IEnumerator<PackageService> currentFilter;
    }

    /// <summary>
    /// The timeout defaults to TimeSpan.Zero when omitted.
    /// </summary>
    public delegate void VectorInfo(Action action, TimeSpan timeout = default);

    public delegate void VectorOptions(SqliteConnection connection);

    /// <summary>
    /// Values follow declaration order, so the first member is zero.
    /// </summary>
    public enum VectorTable
    {
        currentFilter,
        logMap
    }

    internal sealed class VectorToken
    {
        internal static IPAddress currentFilter;
    }

    public delegate void ViewDesigner(Exception exception, string collectorID);

    internal sealed class ViewInfo
    {
        internal static ToolbarSet currentFilter;
    }

    public delegate void ViewSerializer();

    internal sealed class ViewSet
    {
        internal static IEnumerator<CommandInfo> currentFilter;
    }

    internal sealed class WindowList
    {
        internal static FileStream currentFilter;
    }

    public delegate void XmlFileContext(ISessionPersistenceModeChangedEventArgs args);

    internal sealed class XmlFileOptions
    {
        internal static Semaphore currentFilter;
    }

    internal sealed class XmlFileSet
    {
        internal static Action<Exception> currentFilter;
    }

    public enum XmlFileTable
    {
        currentFilter,
        logMap,
        idToken,
        // The names ConditionSettings uses (through its IPVersionSuffix alias).
        Default = currentFilter, IPv4 = logMap, IPv6 = idToken
    }
}

namespace MetaUI
{
    /// <summary>
    /// How time values are shown: unspecified, raw milliseconds, or as a time.
    /// </summary>
    public enum DisplayFormat
    {
        NotSpecified,
        Milliseconds,
        DisplayTime
    }

    /// <summary>
    /// A setting holding a list; CreateElement makes a blank item to fill and Insert adds it, while
    /// ElementName names each item.
    /// </summary>
    public interface ISettingCollection
    {
        string ElementName { get; }
        void Clear();
        void Insert(object item);
        object CreateElement();
        IEnumerator GetEnumerator();
    }

    /// <summary>
    /// OptIn includes only members chosen explicitly; OptOut includes all but excluded ones.
    /// </summary>
    public enum MemberInclusion
    {
        OptIn,
        OptOut
    }

    /// <summary>
    /// None is zero, the default for a type not yet set.
    /// </summary>
    public enum MetaSettingType
    {
        None,
        String,
        Bool,
        Int16,
        Int32,
        Int64,
        UInt16,
        UInt32,
        UInt64,
        Float,
        Double,
        Decimal,
        DateTime,
        Timespan,
        List
    }

    public delegate void SettingChangedHandler(MetaSetting setting);
}

namespace ScreenService
{
    /// <summary>
    /// Remoting contract; the numbers in Member attributes identify fields on the wire, so an
    /// existing number must keep its meaning and new fields need unused numbers.
    /// </summary>
    [Contract(1)]
    public interface IScreenRequest
    {
        [Member(1)]
        string Page { get; set; }

        [Member(2)]
        string SerializedEditableSettings { get; set; }

        /// <summary>
        /// Not marked as a member, so it is never sent directly; BeforeSerialize and
        /// AfterDeserialize move it through SerializedEditableSettings.
        /// </summary>
        MetaSettings EditableSettings { get; set; }

        [Member(3)]
        string SerializedWorkingStateData { get; set; }

        /// <summary>
        /// Carried only through SerializedWorkingStateData, and read-only here, so callers change
        /// the existing object instead of replacing it.
        /// </summary>
        ExpandoObject WorkingStateData { get; }

        [Member(4)]
        string SerializedRequestParams { get; set; }

        ExpandoObject RequestParams { get; }

        /// <summary>
        /// Runs before sending, so every serialized string must be filled from its live object here
        /// or the receiver gets stale text.
        /// </summary>
        [BeforeSerialize]
        void BeforeSerialize();

        /// <summary>
        /// Runs after receiving and rebuilds the unmarked live objects from the serialized strings;
        /// until then they hold nothing from the sender.
        /// </summary>
        [AfterDeserialize]
        void AfterDeserialize();

        /// <summary>
        /// Not a wire member, so its value is computed locally on each side.
        /// </summary>
        bool ForAlerts { get; }
    }

    /// <summary>
    /// Member number 3 is unused here; reusing it for a new field would clash with any peer that
    /// still knows an older meaning.
    /// </summary>
    [Contract(1)]
    public interface IScreenResponse
    {
        [Member(1)]
        string HTML { get; set; }

        [Member(2)]
        string SerializedTraits { get; set; }

        [Member(4)]
        string SerializedEditableSettings { get; set; }

        [Member(5)]
        string SerializedWorkingStateData { get; set; }

        /// <summary>
        /// Like the request, the live settings and state travel only as the serialized strings
        /// filled in by the hooks below.
        /// </summary>
        MetaSettings EditableSettings { get; set; }

        ExpandoObject WorkingStateData { get; }

        [BeforeSerialize]
        void BeforeSerialize();

        [AfterDeserialize]
        void AfterDeserialize();
    }

    public interface IScreenService
    {
        /// <summary>
        /// GetPage and DoAction take the same request shape; only which call is made tells the
        /// server whether to render or act.
        /// </summary>
        IScreenResponse GetPage(IScreenRequest request);
        IScreenResponse DoAction(IScreenRequest request);
        byte[] GetBinaryResource(string resourceName);
        string GetStringResource(string resourceName);
    }
}

namespace Seldevel.Alerts
{
    /// <summary>
    /// The Display names are the text shown to users; "Changed" values mark the first sample after
    /// a flip between passing and failing.
    /// </summary>
    public enum ConditionTriggeredState
    {
        [Display(Name = "Passing")]
        PassUnchanged,
        [Display(Name = "Started Passing")]
        PassChanged,
        [Display(Name = "Failing")]
        FailUnchanged,
        [Display(Name = "Started Failing")]
        FailChanged,
        // Shorter names for the unchanged states.
        Pass = PassUnchanged,
        Fail = FailUnchanged
    }

    /// <summary>
    /// Shared log entry contract; it keeps IDs as plain ints, so names and details are carried as
    /// text in ActionDesc and AlertActionType.
    /// </summary>
    [Contract(1)]
    public interface IAlertLogEntry
    {
        [Member(1)]
        int ID { get; set; }

        [Member(2)]
        int AlertID { get; set; }

        [Member(3)]
        int AlertActionID { get; set; }

        [Member(4)]
        string AlertActionType { get; set; }

        [Member(5)]
        int AlertConditionID { get; set; }

        [Member(6)]
        string SessionID { get; set; }

        [Member(7)]
        int HostID { get; set; }

        [Member(8)]
        DateTime Timestamp { get; set; }

        /// <summary>
        /// Sent as the enum value, so reordering ConditionTriggeredState would change how stored
        /// and remote entries are read.
        /// </summary>
        [Member(9)]
        ConditionTriggeredState ConditionState { get; set; }

        [Member(10)]
        string ActionDesc { get; set; }
    }

    public interface IAlertSystem
    {
        event QueueDictionary ClientAlertActionFired;
        event FormSettings ClientAlertActionTested;

        Seldevel.Settings.Server.EmailSettings EmailSettings { get; }
        ConditionStateTrigger[] ConditionStateTriggers { get; }

        string GetAlertActionName(string alertActionTypeID);
        IEnumerable<AlertLogEntry> GetAlertLogEntries();
        IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID);
        void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles);
        void AddHostToAlert(int alertID, string sessionID, int hostID);
        string AddMaskToAlert(int alertID, int maskID, string mask);
        int GetAlertConfigCount();
    }

    /// <summary>
    /// Sent to clients when an alert action fires; the action itself goes as serialized text in
    /// SerializedAlertAction.
    /// </summary>
    [Contract(1)]
    public interface IClientAlertActionEventArgs
    {
        [Member(1)]
        int AlertID { get; set; }

        [Member(2)]
        string AlertName { get; set; }

        [Member(3)]
        int HostID { get; set; }

        [Member(4)]
        string SessionID { get; set; }

        [Member(5)]
        int AlertActionID { get; set; }

        [Member(6)]
        string AlertActionType { get; set; }

        [Member(7)]
        string SerializedAlertAction { get; set; }

        /// <summary>
        /// Passed and Changed together map onto the four ConditionTriggeredState values.
        /// </summary>
        [Member(8)]
        bool ConditionStatePassed { get; set; }

        [Member(9)]
        bool ConditionStateChanged { get; set; }

        [Member(10)]
        ITraceEventArgs TraceEventArgs { get; set; }
    }

    [Contract(1)]
    public interface ISessionAlertConfig
    {
        [Member(1)]
        int AlertID { get; set; }

        [Member(2)]
        int HostID { get; set; }
    }
}

namespace Seldevel.Common
{
    [Contract(1)]
    public interface IDateTimeRange
    {
        [Member(1)]
        DateTime Start { get; set; }

        [Member(2)]
        DateTime End { get; set; }
    }

    /// <summary>
    /// All members are getter-only yet numbered for the wire, so implementations need their own way
    /// to set them when deserialized.
    /// </summary>
    [Contract(1)]
    public interface ITemporalRange
    {
        [Member(1)]
        TimeSpan Period { get; }

        [Member(2)]
        DateTime StartDatime { get; }

        [Member(3)]
        DateTime EndDatime { get; }
    }

    /// <summary>
    /// NotSpecified is zero so an unset value means no platform.
    /// </summary>
    public enum ProductOS
    {
        NotSpecified,
        Windows,
        Mac,
        iOS,
        Android
    }
}

namespace Seldevel.Controller
{
    public enum AdvancedCargo
    {
        Default,
        String,
        File
    }

    /// <summary>
    /// Enums carried over remoting are sent by value; append new members at the end so existing
    /// numbers keep their meaning.
    /// </summary>
    [Contract(1)]
    public enum CollectorAction
    {
        Initialized,
        Started,
        Paused,
        Closed
    }

    /// <summary>
    /// Stored as a byte, so the count of modes must stay within byte range.
    /// </summary>
    [Contract(1)]
    public enum CollectorMode : byte
    {
        Local,
        Magneto,
        Sentinel
    }

    /// <summary>
    /// Appending only; persisted or remote peers read these as numbers.
    /// </summary>
    [Contract(1)]
    public enum CollectorStatus
    {
        Uninitialized,
        Closed,
        Running,
        Paused,
        AdminPaused,
        Closing,
        Undefined
    }

    [Contract(1)]
    public enum DynamicDnsMode
    {
        Off,
        Auto
    }

    [Contract(1)]
    public interface IAggregationProcessState
    {
        [Member(1)]
        bool Started { get; set; }
    }

    [Contract(1)]
    public interface IClientSentinelInfo
    {
        [Member(1)]
        string Name { get; set; }

        [Member(2)]
        long ID { get; set; }

        [Member(3)]
        string UniqueID { get; set; }

        [Member(4)]
        bool IsOnline { get; set; }

        [Member(5)]
        string SecurityKey { get; set; }
    }

    /// <summary>
    /// A tracing session on one target. Most queries come in sync and Task pairs; both forms are
    /// meant to return the same state.
    /// </summary>
    public interface ICollector
    {
        IHost TargetHost { get; }
        string CollectorID { get; }
        string SessionID { get; }
        string SentinelID { get; }
        long HubSentinelID { get; }
        string OriginalTarget { get; }
        DateTime FirstStartedAt { get; }

        bool RequiresEntireDataAggregation();
        event StubLayout HostHasAlertChanged;
        event DeviceStream TraceHopEvent;
        event FileLoader StatusChanged;
        event XmlFileContext PersistenceModeChanged;
        event ActivatorDesigner DynamicDnsModeChanged;
        event AspectOptions CommentsChanged;
        event TemplateCollection HostNameChanged;
        event MemoryEventArgs ConfigurationChanged;
        event PackageCollection TraceIntervalChanged;
        event AspectList TargetHostChanged;
        event Action<string> UINotice;

        Task<SessionPersistenceMode> GetPersistenceModeAsync();
        SessionPersistenceMode GetPersistenceMode();
        Task SetPersistenceMode(SessionPersistenceMode newMode);
        void SetDynamicDnsMode(DynamicDnsMode newMode);
        bool HostHasAlert(int hostID);
        void SetHostHasAlert(int hostID, bool hasAlert);
        CollectorStatus GetStatus();
        Task<CollectorStatus> GetStatusAsync();
        string GetSentinelName();
        Task<string> GetSentinelNameAsync();
        /// <summary>
        /// The flag tells the collector that every collector is closing at the same time.
        /// </summary>
        CollectorStatus Close(bool allCollectorsClosing);
        CollectorStatus Start();
        CollectorStatus Pause();
        Task<CollectorStatus> PauseAsync();
        CollectorStatus AdminAppropriation(bool disable);
        IList<IComment> GetComments();
        IComment UpdateComment(IComment comment, CommentAction action);
        IHost GetTargetHost();
        IHost GetHost(int hostID);
        int FindHostByIP(IPAddress ip);
        IHost[] GetHosts(int[] hostIDs);
        string GetConfigurationName();
        Task<string> GetConfigurationNameAsync();
        void SetConfiguration(string configID);
        string GetConfigurationID();
        Task<string> GetConfigurationIDAsync();
        void SetTraceInterval(TimeSpan interval);
        Task<TimeSpan> GetTraceIntervalAsync();
        TimeSpan GetTraceInterval();
        IDateTimeRange GetDataTemporals();
        /// <summary>
        /// The two ints give how many samples before the start to also load and a cap on the total
        /// loaded.
        /// </summary>
        void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad);
        float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime);
        bool HasBeenPersisted();
        IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs);
        IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs);
        void PersistEntities(string progressLoaderID);
        /// <summary>
        /// ticksPerPoint sets bucket width in DateTime ticks; 10,000 ticks make 1 ms, so
        /// 600,000,000 gives one point per minute.
        /// </summary>
        IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter);
        /// <summary>
        /// Only comments within maxDiffMinutes of the given date are candidates.
        /// </summary>
        IComment GetComment(DateTime date, double maxDiffMinutes);
        IHostEvents GetHostEvents(int hostID);
        void ReResolveDnsName(int hostID);
        void RenameHost(int hostID, string newName);
        /// <summary>
        /// The focus bounds are longs, unlike the DateTime ranges elsewhere in this interface.
        /// </summary>
        string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd);
    }

    [Contract(1)]
    public interface ICollectorSessionData
    {
        [Member(1)]
        string CollectorID { get; set; }

        [Member(2)]
        string SessionID { get; set; }
    }

    [Contract(1)]
    public interface ICollectorStatusEventArgs
    {
        [Member(1)]
        string CollectorID { get; set; }

        [Member(2)]
        CollectorAction Action { get; set; }

        [Member(3)]
        CollectorStatus NewStatus { get; set; }

        [Member(4)]
        bool FirstTimeStarted { get; set; }
    }

    [Contract(1)]
    public interface ICommentChangeArgs
    {
        [Member(1)]
        IComment Comment { get; set; }

        [Member(2)]
        CommentAction Action { get; set; }
    }

    [Contract(1)]
    public interface IConfigurationChangedArgs
    {
        [Member(1)]
        string CollectorID { get; set; }

        [Member(2)]
        string ConfigurationID { get; set; }

        [Member(3)]
        string ConfigurationName { get; set; }
    }

    /// <summary>
    /// Events here are not numbered members, so they are not part of the serialized data; only
    /// ContractID and HostID travel.
    /// </summary>
    [Contract(1)]
    public interface IHostEvents
    {
        event DeviceStream TraceHop;
        event TemplateCollection HostNameChanged;

        [Member(1)]
        string ContractID { get; set; }

        [Member(2)]
        int HostID { get; set; }
    }

    [Contract(1)]
    public interface IHostHasAlertChangedArgs
    {
        [Member(1)]
        int HostID { get; set; }

        [Member(2)]
        bool HasAlert { get; set; }
    }

    [Contract(1)]
    public interface IMaghubBetaMessageReceivedArgs
    {
        [Member(1)]
        string Message { get; set; }

        [Member(2)]
        bool Disable { get; set; }
    }

    [Contract(1)]
    public interface IMaghubProtocolConfiguredArgs
    {
        [Member(1)]
        bool SelfConfiguredMagneto { get; set; }
    }

    [Contract(1)]
    public interface IMagnetoClientConnectionChangedArgs
    {
        /// <summary>
        /// State is a plain int rather than an enum, so both ends must agree on its values on their
        /// own.
        /// </summary>
        [Member(1)]
        int State { get; set; }
    }

    [Contract(1)]
    public interface IMagnetoConnectionChangedArgs
    {
        [Member(1)]
        bool Connected { get; set; }
    }

    [Contract(1)]
    public interface IMagnetoSentinelOnlineStatusChangedArgs
    {
        [Member(1)]
        string SentinelUniqueID { get; set; }

        [Member(2)]
        bool IsOnline { get; set; }
    }

    [Contract(1)]
    public interface IOpenSquadResult
    {
        [Member(1)]
        OpenSquadResultStatus Status { get; set; }
    }

    /// <summary>
    /// The main server-side API; it is disposable, so callers own its lifetime and should dispose
    /// it when done.
    /// </summary>
    public interface IPingServer : IDisposable
    {
        event FileLoader CollectionStatusEvent;
        event DiskToken SettingsChangedEvent;
        event DeploymentInvoker SessionPersistenceUpdated;
        event ViewSerializer SquadListUpdated;
        event EmulatorTree SquadStartedRunning;
        event TemplateLoader SummaryListUpdated;
        event DirectoryHelper AggregationProcessStateChanged;
        event ToolbarConverter MagnetoClientChanged;
        event DirectoryCollection MagnetoConnectionChanged;
        event OutlineLayout SentinelConnectionChanged;
        event ActivityDictionary MagnetoSentinelOnlineStatusChanged;
        event Emulator SentinelOfflineNotification;
        event SymbolLayout MagHubProtocolConfigured;
        event ServerManager MagnetoClientConnectionChanged;
        event DriveQueue SentinelLndDeviceDataReceived;
        event MenuItemType MagHubMessageNeedsDisplayed;

        IProgressInfo GetAggregationProcessInfo();
        void ThrowTextException();
        bool IsPersistenceInitialized();
        Task<ISentinelConnectionInfo> GetSentinelConnectionInfo();
        Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo();
        Task<bool> IsMagnetoEnabledAsync();
        Task<bool> IsSentinelEnabled();
        Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf);
        Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid);
        void UseMagHubConfigUrl(string urlConfig, bool selfConfig);
        string LoadSession(string sessionID);
        /// <summary>
        /// The sync and async forms take the same arguments; the returned string identifies the new
        /// trace.
        /// </summary>
        string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart);
        Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart);
        /// <summary>
        /// Sentinel traces use the hub sentinel ID rather than a target address; the flag makes the
        /// call wait for the first trace.
        /// </summary>
        Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID, TimeSpan traceInterval, long sentinelID, bool waitForFirstTrace);
        string GetCustomDataFolder();
        ICollector GetCollectorByID(string collectorID);
        Task<ICollector> GetCollectorByIDAsync(string collectorID);
        string GetCollectorIDBySessionID(string sessionID);
        bool ContainsCollectorKey(string collectorID);
        bool HasAnyCollectors();
        int CollectorCount();
        string[] GetDatabaseIntegrity();
        void CloseCollector(string collectorID);
        int RunningCollectorCount();
        string[] GetRunningCollectorsIDs();
        void PauseAllRunningCollectors();
        ICollectorSessionData[] GetCollectorSessionData();
        IProgressInfo CreateProgressInfo();
        /// <summary>
        /// numOfSamples and importToDB control how much of the file is loaded and whether it is
        /// stored rather than held in memory.
        /// </summary>
        Task<string> LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newCollectorID, string targetDescription);
        /// <summary>
        /// Export is bounded by both the time range and maxSampleCount.
        /// </summary>
        Task<byte[]> SavePP2(string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount, Seldevel.Licensing.ILicense license);
        /// <summary>
        /// The defaults give long format, the "u" universal sortable date pattern, and no focus
        /// range.
        /// </summary>
        void SaveCsv(string collectorID, Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", WindowEventArgs focusRange = null);
        void CloseAdHocsSessions();
        string DeleteSession(string sessionID);
        Task<string> DeleteSessionAsync(string sessionID);
        ISessionSnapshot[] GetAllStoredSessions();
        Task<ISessionSnapshot[]> GetAllStoredSessionsAsync();
        long GetSampleCountForSession(string sessionID);
        Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions();
        ISquad[] GetAllStoredSquads();
        ISquad GetRunningSquad();
        /// <summary>
        /// The threshold is passed with each call; the blocking flag chooses whether the caller
        /// waits.
        /// </summary>
        void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true);
        ISquad StartNewSquad(string description);
        void RenameSquad(string description);
        void RenameOtherSquad(string squadGuid, string description);
        OpenSquadResult OpenSquad(string squadGuid);
        void DeleteSquad(string squadGuid);
        IMetaStuff GetSettingMetaUI(string metaUIType);
        MetaSettings GetNewServerConfig();
        IMetaStuff GetPacketTypeMeta(string genName);
        void SaveMetaSettings(MetaSettings settings);
        IBaseConfiguration[] GetConfigurations();
        Task<IEnumerable<ClientSentinelInfo>> GetSentinels();
        Task<ClientSentinelInfo> CreateSentinel(string sentinelName);
        Task DeleteSentinel(string sentinelUniqueID);
        Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID);
        Task<string> EnableMagnetoFromLicense(string magnetoName);
        void DisableController();
        Task DisableLocalAgent();
        Task<string> GetSentinelConfigLink(string sentinelUniqueId);
        Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail);
        Task<string> TestMagnetoConfiguration(string configUrl);
        Task<string> TestSentinelConfiguration(string configUrl);
        Task<string> GetAutoSentinelConfigLink();
        Task<string> SendSentinelAutoConfigLink(string destinationEmail);
        void CloseCollectors();
        void CloseDownSquad();
        IBaseConfiguration GetConfiguration(string configID);
        string GetDefaultConfigID();
        TimeSpan GetDefaultTraceInterval();
        Task<IHostStatDef[]> GetAllHostStatDefs();
        ISummary GetAllTargetsSummary();
        ISummary CreateNewSummary(string description);
        ISummary CreateNewSummaryAutoNamed();
        List<ISummaryDetails> GetAllSummaryDetails();
        ISummary FindSummaryByUniqueID(string summaryUniqueID);
        void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID);
        void DeleteSummary(string summaryUniqueID);
        void DeleteAllSummaries();
        bool HasStoredSessions();
        string GetServerVersion();
        ExceptionBundle CreateSupportTicketExceptionBundle();
    }

    /// <summary>
    /// Describes a collector on a remote side; the numbered fields mirror the read-only properties
    /// of ICollector.
    /// </summary>
    [Contract(1)]
    public interface IRemoteCollector
    {
        [Member(1)]
        string CollectorID { get; set; }

        [Member(2)]
        int TargetHostID { get; set; }

        [Member(3)]
        string SessionID { get; set; }

        [Member(4)]
        string ConfigurationID { get; set; }

        [Member(5)]
        string OriginalTarget { get; set; }

        [Member(6)]
        DateTime FirstStartedAt { get; set; }

        [Member(7)]
        string SentinelID { get; set; }

        [Member(8)]
        long HubSentinelID { get; set; }
    }

    [Contract(1)]
    public interface ISentinelConnectionChangedArgs
    {
        [Member(1)]
        bool Connected { get; set; }
    }

    [Contract(1)]
    public interface ISentinelInfoWithSessionCounts
    {
        [Member(1)]
        int AllSessions { get; set; }

        [Member(2)]
        int AssociatedSessions { get; set; }

        [Member(3)]
        ClientSentinelInfo Info { get; set; }
    }

    [Contract(1)]
    public interface ISentinelLndDeviceDataArgs
    {
        [Member(1)]
        long SentinelID { get; set; }

        [Member(2)]
        string IP { get; set; }

        [Member(3)]
        string MacVendorInfo { get; set; }

        [Member(4)]
        string MacAddress { get; set; }

        [Member(5)]
        float ResponseLatency { get; set; }

        [Member(6)]
        string[] DiscoveryProtocols { get; set; }

        [Member(7)]
        string[] Descriptions { get; set; }

        [Member(8)]
        string Hostname { get; set; }
    }

    [Contract(1)]
    public interface ISentinelOfflineNotificationArgs
    {
        [Member(1)]
        long SentinelID { get; set; }

        /// <summary>
        /// SessionID is a long here, while other contracts use string session IDs.
        /// </summary>
        [Member(2)]
        long SessionID { get; set; }

        [Member(3)]
        string Message { get; set; }

        [Member(4)]
        bool IsConfigured { get; set; }
    }

    [Contract(1)]
    public interface ISessionDynamicDnsModeChangedEventArgs
    {
        [Member(1)]
        DynamicDnsMode OldMode { get; set; }

        [Member(2)]
        DynamicDnsMode NewMode { get; set; }
    }

    [Contract(1)]
    public interface ISessionPersistenceModeChangedEventArgs
    {
        [Member(1)]
        SessionPersistenceMode OldMode { get; set; }

        [Member(2)]
        SessionPersistenceMode NewMode { get; set; }
    }

    [Contract(1)]
    public interface ITargetHostChangedArgs
    {
        [Member(1)]
        string CollectorID { get; set; }

        [Member(2)]
        int HostID { get; set; }

        [Member(3)]
        IPAddress IPAddress { get; set; }
    }

    [Contract(1)]
    public interface ITraceIntervalChangedArgs
    {
        [Member(1)]
        TimeSpan Interval { get; set; }

        [Member(2)]
        string CollectorID { get; set; }
    }

    public enum OpenSquadResultStatus
    {
        Success,
        SquadNotFound,
        AlreadyOpen
    }

    /// <summary>
    /// The form of connection a client uses to reach the server.
    /// </summary>
    public enum ServerConnectionType
    {
        Local,
        Service,
        TCP
    }

    /// <summary>
    /// Whether packet capture uses WinPcap: never, only when installed, or always.
    /// </summary>
    public enum UseWinPcap
    {
        Never,
        IfAvailable,
        Always
    }
}

namespace Seldevel.ExceptionManagement
{
    public interface IBoundaryExceptionService
    {
        event ConnectionDictionary StrandedServerException;
    }
}

namespace Seldevel.Licensing
{
    /// <summary>
    /// None is zero, so an unset source reads as no entitlement.
    /// </summary>
    [Contract(1)]
    public enum EntitlementSource
    {
        None,
        Bundle,
        KeyCode,
        Trial
    }
}
