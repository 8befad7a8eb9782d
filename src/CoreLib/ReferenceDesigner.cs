using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Net;
using Remoting;
using System.Threading;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using MetaUI;
using ScreenResources;

namespace CoreLib
{
    public class ReferenceDesigner : Remotable, IPingServer, IDisposable
    {
        private static int instanceCounter;

        /// <summary>
        /// Mapping of known ICollectorProxies by their collectorID string.
        /// </summary>
        Dictionary<string, TaskCompletionSource<CollectorProxy>> collectors = new Dictionary<string, TaskCompletionSource<CollectorProxy>>();

        public ReferenceDesigner(string name, IClientTransport transport) : base(name, transport)
        {
        }

        private static int NextInstanceNumber()
        {
            // Interlocked makes the counter safe to increment from several threads at once. The
            // first call returns 1.
            return Interlocked.Increment(ref instanceCounter);
        }

        #region Events
        /// <summary>
        /// Event broadcast when the state of the aggregation engine changes.
        /// </summary>
        public event DirectoryHelper AggregationProcessStateChanged
        {
            // Every event accessor here forwards to the base class keyed by the event name, so
            // each name must match the name the controller publishes under. nameof keeps the two
            // in step when an event is renamed.
            add { SubscribeEvent(value, nameof(AggregationProcessStateChanged)); }
            remove { UnsubscribeEvent(value, nameof(AggregationProcessStateChanged)); }
        }
        /// <summary>
        /// Event broadcast when a saved user Session is created, updated or deleted.
        /// </summary>
        public event DeploymentInvoker SessionPersistenceUpdated
        {
            add { SubscribeEvent(value, nameof(SessionPersistenceUpdated)); }
            remove { UnsubscribeEvent(value, nameof(SessionPersistenceUpdated)); }
        }
        /// <summary>
        /// Event broadcast when a squad is created, deleted or renamed.
        /// </summary>
        public event ViewSerializer SquadListUpdated
        {
            add { SubscribeEvent(value, nameof(SquadListUpdated)); }
            remove { UnsubscribeEvent(value, nameof(SquadListUpdated)); }
        }
        /// <summary>
        /// Event broadcast when a squad becomes active.
        /// </summary>
        public event EmulatorTree SquadStartedRunning
        {
            add { SubscribeEvent(value, nameof(SquadStartedRunning)); }
            remove { UnsubscribeEvent(value, nameof(SquadStartedRunning)); }
        }
        /// <summary>
        /// Event broadcast when the status of a Collector has changed.
        /// </summary>
        public event FileLoader CollectionStatusEvent
        {
            add { SubscribeEvent(value, nameof(CollectionStatusEvent));}
            remove { UnsubscribeEvent(value, nameof(CollectionStatusEvent));}
        }

        /// <summary>
        /// Broadcast when the edition of Seldevel Anywhere has changed.
        /// </summary>
        public event FunctionDesigner ViewOutline
        {
            add { SubscribeEvent(value, nameof(ViewOutline));}
            remove { UnsubscribeEvent(value, nameof(ViewOutline));}
        }

        /// <summary>
        /// Event broadcast when a setting has been changed.
        /// </summary>
        public event DiskToken SettingsChangedEvent
        {
            add { SubscribeEvent(value, nameof(SettingsChangedEvent));}
            remove { UnsubscribeEvent(value, nameof(SettingsChangedEvent));}
        }

        /// <summary>
        /// Event broadcast when the client's summary search configuration changes.
        /// </summary>
        public event TemplateLoader SummaryListUpdated
        {
            add { SubscribeEvent(value, nameof(SummaryListUpdated));}
            remove { UnsubscribeEvent(value, nameof(SummaryListUpdated));}
        }

        /// <summary>
        /// Event broadcast when client's connection to magneto has changed.
        /// </summary>
        public event ToolbarConverter MagnetoClientChanged
        {
            add { SubscribeEvent(value, nameof(MagnetoClientChanged));}
            remove { UnsubscribeEvent(value, nameof(MagnetoClientChanged));}
        }

        /// <summary>
        /// Event broadcast when connection to the Magneto has changed.
        /// </summary>
        public event DirectoryCollection MagnetoConnectionChanged
        {
            add { SubscribeEvent(value, nameof(MagnetoConnectionChanged));}
            remove { UnsubscribeEvent(value, nameof(MagnetoConnectionChanged));}
        }

        /// <summary>
        /// Event broadcast when Hub's connection to sentinel has changed.
        /// </summary>
        public event OutlineLayout SentinelConnectionChanged
        {
            add { SubscribeEvent(value, nameof(SentinelConnectionChanged));}
            remove { UnsubscribeEvent(value, nameof(SentinelConnectionChanged));}
        }

        /// <summary>
        /// Event broadcast when connection status of a lightningd instance changed on Magneto.
        /// </summary>
        public event ActivityDictionary MagnetoSentinelOnlineStatusChanged
        {
            add { SubscribeEvent(value, nameof(MagnetoSentinelOnlineStatusChanged));}
            remove { UnsubscribeEvent(value, nameof(MagnetoSentinelOnlineStatusChanged));}
        }

        /// <summary>
        /// Event broadcast when Hub's connection to a Sentinel fails and all connection attempts have been exhausted.
        /// </summary>
        public event Emulator SentinelOfflineNotification
        {
            add { SubscribeEvent(value, nameof(SentinelOfflineNotification));}
            remove { UnsubscribeEvent(value, nameof(SentinelOfflineNotification));}
        }

        /// <summary>
        /// Event broadcast when Hub has loaded a MagHubServerProtocol.
        /// </summary>
        public event SymbolLayout MagHubProtocolConfigured
        {
            add { SubscribeEvent(value, nameof(MagHubProtocolConfigured));}
            remove { UnsubscribeEvent(value, nameof(MagHubProtocolConfigured));}
        }

        /// <summary>
        /// Event broadcast when a client connects to Hub.
        /// </summary>
        public event ServerManager MagnetoClientConnectionChanged
        {
            add { SubscribeEvent(value, nameof(MagnetoClientConnectionChanged));}
            remove { UnsubscribeEvent(value, nameof(MagnetoClientConnectionChanged));}
        }

        /// <summary>
        /// Event broadcast when lightningd returns information about a device.
        /// </summary>
        public event DriveQueue SentinelLndDeviceDataReceived
        {
            add { SubscribeEvent(value, nameof(SentinelLndDeviceDataReceived));}
            remove { UnsubscribeEvent(value, nameof(SentinelLndDeviceDataReceived));}
        }

        /// <summary>
        /// Broadcasted when a message is sent to the Hub for this client, with instructions to the Hub client regarding displaying the message.
        /// </summary>
        public event MenuItemType MagHubMessageNeedsDisplayed
        {
            add { SubscribeEvent(value, nameof(MagHubMessageNeedsDisplayed));}
            remove { UnsubscribeEvent(value, nameof(MagHubMessageNeedsDisplayed));}
        }
        #endregion

        /// <summary>
        /// Gets the custom data folder that user's database and other persisted Sessions and configuration files are located in.
        /// </summary>
        public string GetCustomDataFolder()
        {
            return DoRemoteFunction<string>(nameof(GetCustomDataFolder));
        }

        /// <summary>
        /// Returns an ICollectorProxy by its ID or null if there is not a Collector with that ID.
        /// </summary>
        public ICollector GetCollectorByID(string collectorID)
        {
            if(collectorID==null)
                return null;
            // The dictionary holds one TaskCompletionSource per collector ID, so concurrent
            // callers for the same ID share a single remote lookup. Only the caller that inserts
            // the entry performs the remote call; every other caller blocks on that entry's task
            // until it completes.
            TaskCompletionSource<CollectorProxy> task;
            bool newTask = false;
            lock (collectors)
            {
                // The lookup and the insert happen under the same lock. Without that, two threads
                // could both miss the key and then both call Add, and the second Add would throw
                // on the duplicate key.
                if (!collectors.TryGetValue(collectorID, out task))
                {
                    // Make a task that will get completed when first CollectorProxy creation is done
                    newTask = true;
                    task = new TaskCompletionSource<CollectorProxy>();
                    collectors.Add(collectorID, task);
                }
            }
            // The remote call runs outside the lock, so a slow controller only delays callers
            // asking for this ID and not lookups for other IDs.
            if(newTask)
            { 
                
                try
                {
                    var collectorRaw = DoRemoteFunction<CollectorProxy>(nameof(GetCollectorByID), collectorID);
                    // When the server knows no collector with this ID, the entry is removed before
                    // the waiters are released with null. A later call for the same ID then asks
                    // the server again instead of getting a cached null.
                    if(collectorRaw==null)
                    {
                        lock (collectors)
                        {
                            collectors.Remove(collectorID);
                        }
                        task.SetResult(null);
                        return null;
                    }

                    // Subscribe to collector events
                    collectorRaw.SubscribeEventFirstCalled(nameof(ICollector.StatusChanged), new FileLoader(their =>
                    {
                        collectorRaw.FormatComponent(their.NewStatus);
                    }));
                    collectorRaw.SubscribeEventFirstCalled(nameof(ICollector.LoadUnLoadCollectors), new Action(() =>
                    {
                        collectorRaw.RebuildToolbox();
                    }));

                    task.SetResult(collectorRaw);
                }
                catch(Exception e)
                {
                    // A failed lookup is not cached either: the waiters get the error, and a later
                    // call asks the server again.
                    lock (collectors)
                    {
                        collectors.Remove(collectorID);
                    }
                    task.SetException(e);
                    throw;
                }
            }
            
            // GetResult blocks the calling thread and rethrows the original exception without
            // wrapping it in an AggregateException. For the creating caller the task has already
            // finished at this point. For the others this is where they wait.
            return task.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Async call to get an Collector on the server by its ID. Collector will be automatically loaded if it is not already.
        /// </summary>
        public Task<ICollector> GetCollectorByIDAsync(string collectorID)
        {
            // This wraps the blocking lookup on a thread-pool thread rather than using a native
            // async remote call. The caller is not blocked, but a pool thread is held for as long
            // as the wait lasts.
            return Task.Run(() =>
            {
                return GetCollectorByID(collectorID);
            });
        }

        /// <summary>
        /// Returns the ID of the Collector running this SessionID or null if there is no matching running Collector with that SessionID.
        /// </summary>
        public string GetCollectorIDBySessionID(string sessionID)
        {
            return DoRemoteFunction<string>(nameof(GetCollectorIDBySessionID), sessionID);
        }

        /// <summary>
        /// This drops the cached entry once a collector reports Closed, so a later GetCollectorByID
        /// fetches a fresh proxy. It only matches when the event's CollectorID equals the
        /// dictionary key. Every other status leaves the cache unchanged.
        /// </summary>
        private void BuildCondition(ICollectorStatusEventArgs changeEvent)
        {
            if(changeEvent.NewStatus==CollectorStatus.Closed)
            {
                lock (collectors)
                {
                    var removed = collectors.Remove(changeEvent.CollectorID);
                }
            }
        }

        /// <summary>
        /// Change the URL used to download the MagHubConfiguration file which is used when inviting new Sentinels to this Controller's MagHub.
        /// </summary>
        /// <param name="urlConfig">URL to the new Config file to use</param>
        public void UseMagHubConfigUrl(string urlConfig,bool selfConfig)
        {
            DoRemoteFunction(nameof(UseMagHubConfigUrl),urlConfig,selfConfig);
        }

        /// <summary>
        /// Requests that sentinelID start lnd
        /// </summary>
        /// <param name="sentinelID">MagHubId for the sentinel that should start lnd</param>
        /// <param name="requestGuid">A unique ID that will be returned in the results events from lightningd on sentinel if this request needed to take.</param>
        /// <param name="useArp">Search ARP for devices</param>
        /// <param name="useSsdp">Send SSDP on the network</param>
        /// <param name="useSubnetping">Use subnet-based search to find devices</param>
        /// <param name="useZeroconf">Search Zeroconf for devices</param>
        public Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf)
        {
            return DoRemoteFunctionAsync<bool>(nameof(StartLndOnSentinel),
                sentinelID,requestGuid,useArp,useSsdp,useSubnetping,useZeroconf);
        }

        /// <summary>
        /// Stop the lnd instance that is currently scanning lights
        /// </summary>
        /// <param name="sentinelID">MagHubId of Sentinel hosting the lnd scan</param>
        /// <param name="requestGuid">Requester's unique ID for this request, it will be returned with the stopped event when done.</param>
        public Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid)
        {
            return DoRemoteFunctionAsync<bool>(nameof(StopLndOnSentinel),sentinelID,requestGuid);
        }

        /// <summary>
        /// Gets the status of all hosting sentinels
        /// </summary>
        public Task<ISentinelConnectionInfo> GetSentinelConnectionInfo()
        {
            return DoRemoteFunctionAsync<ISentinelConnectionInfo>(nameof(GetSentinelConnectionInfo));
        }

        /// <summary>
        /// Get the information about where we are connected to Magneto
        /// </summary>
        public Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo()
        {
            return DoRemoteFunctionAsync<IMagnetoConnectionInfo>(nameof(GetMagnetoConnectionInfo));
        }

        /// <summary>
        /// Enable this Controller to work under a Magneto with the specified Name or ID number. 
        /// Returns an empty string or null if it was unsuccessful.
        /// </summary>
        public Task<string> EnableMagnetoFromLicense(string magnetoName)
        {
            return DoRemoteFunctionAsync<string>(nameof(EnableMagnetoFromLicense), magnetoName);
        }

        /// <summary>
        /// Disable the Controller from working under Magneto
        /// </summary>
        public void DisableController()
        {
            DoRemoteFunction(nameof(DisableController));
        }

        public Task DisableLocalAgent()
        {
            return DoRemoteFunctionAsync(nameof(DisableLocalAgent));
        }
        /// <summary>
        /// Retrieve a list of Sessions that have been allocated to this Controller but are not loaded yet.
        /// </summary>
        public Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions()
        {
            return DoRemoteFunctionAsync<ISessionSnapshot[]>(nameof(GetUnloadedMagnetoSessions));
        }

        /// <summary>
        /// Get if the Controller is currently enabled to run as a part of Magneto
        /// </summary>
        public Task<bool> IsMagnetoEnabledAsync()
        {
            return DoRemoteFunctionAsync<bool>(nameof(IsMagnetoEnabledAsync));
        }

        /// <summary>
        /// Get whether the sentinel is enabled and connected to a Magneto.
        /// </summary>
        public Task<bool> IsSentinelEnabled()
        {
            return DoRemoteFunctionAsync<bool>(nameof(IsSentinelEnabled));
        }
        /// <summary>
        /// Creates a new user session using a Config with the given ID to connect to a target.
        /// A TraceRoute (or Ping if TraceRoute is disabled) will be run every interval specified.
        /// This function will return the new ICollector's ID.
        /// </summary>
        public Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID, TimeSpan traceInterval, long sentinelID,bool waitForFirstTrace)
        {
            return DoRemoteFunctionAsync<string>(nameof(CreateNewTraceOnSentinel), targetDescription, configID,  traceInterval, sentinelID,waitForFirstTrace);
        }
        /// <summary>
        /// Creates a new user session using a Config with the given ID to connect to a target.
        /// A TraceRoute (or Ping if TraceRoute is disabled) will be run every interval specified.
        /// This function will return the new ICollector's ID.
        /// The autoStart parameter determines whether the newly created session will automatically start gathering performance data.
        /// Please note: the Adder license must be active on an Seldevel Anywhere instance before using the 
        /// targetDescription, targetHostname or targetIP variables will add new hosts and Sessions.
        /// If none of hostname, description or IP address are specified an exception will be thrown.
        /// </summary>
        /// <param name="newSessionID">If null, this value is ignored and a new GUID is created. This is robust to ID collisions.</param>
        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return DoRemoteFunction<string>(nameof(CreateNewTrace), targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart);
        }

        /// <summary>
        /// Same as CreateNewTrace but requires that only the config ID and sessionID be set (the description is used as the only variable that determines what IP and hostname are getting traced).
        /// </summary>
        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval,
            string newSessionID, bool autoStart)
        {
            return DoRemoteFunctionAsync<string>(nameof(CreateNewTraceAsync),targetDescription,targetIP,targetHostname,configID,traceInterval,newSessionID,autoStart);
        }

        /// <summary>
        /// Creates a collector based on one of the stored sessions and returns the collector's ID.
        /// This collector must be interacted with in order to have the modified stored session data persist. So just use the regular GetCollector call to load data.
        /// Returns null if given sessionID doesn't exist in any saved data.
        /// </summary>
        public string LoadSession(string sessionID)
        {
            return DoRemoteFunction<string>(nameof(LoadSession), sessionID);
        }

        /// <summary>
        /// Deletes a stored session
        /// </summary>
        public string DeleteSession(string sessionID)
        {
            return DoRemoteFunction<string>(nameof(DeleteSession), sessionID);
        }

        /// <summary>
        /// Delete a persisted session on disk.
        /// </summary>
        public async Task<string> DeleteSessionAsync(string sessionID)
        {
            return await DoRemoteFunctionAsync<string>(nameof(DeleteSessionAsync), sessionID);
        }

        public bool ContainsCollectorKey(string collectorID) => DoRemoteFunction<bool>(nameof(ContainsCollectorKey), collectorID);

        /// <summary>
        /// Close's all "ad-hoc" generated sessions - the sessions the user created by beginning to ping items in the "HostPinger" or "HostTracer", etc.
        /// </summary>
        public void CloseAdHocsSessions()
        {
            DoRemoteFunction(nameof(CloseAdHocsSessions));
        }

        /// <summary>
        /// Returns true when stored sessions and targets are loaded and not in the middle of being validated and integrity checks run.
        /// </summary>
        public bool IsPersistenceInitialized()
        {
            return DoRemoteFunction<bool>(nameof(IsPersistenceInitialized));
        }

        /// <summary>
        /// Disposes this instance and the mapped ICollector on Server side.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Gets the total sample count recorded across all discrete (persisted) SessionRows.
        /// </summary>
        public long GetSampleCountForSession(string sessionID)
        {
            return DoRemoteFunction<long>(nameof(GetSampleCountForSession), sessionID);
        }

        /// <summary>
        /// Gets a list of all current stored session summaries.
        /// </summary>
        public ISessionSnapshot[] GetAllStoredSessions()
        {
            return DoRemoteFunction<ISessionSnapshot[]>(nameof(GetAllStoredSessions));
        }

        /// <summary>
        /// Async version of GetAllStoredSessions
        /// </summary>
        public Task<ISessionSnapshot[]> GetAllStoredSessionsAsync()
        {
            return DoRemoteFunctionAsync<ISessionSnapshot[]>(nameof(GetAllStoredSessionsAsync));
        }

        public ISessionSnapshot[] TestDeployment()
        {
            return DoRemoteFunction<ISessionSnapshot[]>(nameof(TestDeployment));
        }

        /// <summary>
        /// Returns bool if there are any stored sessions, preferred over counting the returned data
        /// </summary>
        public bool HasStoredSessions()
        {
            return DoRemoteFunction<bool>(nameof(HasStoredSessions));
        }

        public bool HasAnyCollectors() => DoRemoteFunction<bool>(nameof(HasAnyCollectors));

        public void ThrowTextException() => DoRemoteFunction(nameof(ThrowTextException));

        public int CollectorCount() => DoRemoteFunction<int>(nameof(CollectorCount));

        public int RunningCollectorCount() => DoRemoteFunction<int>(nameof(RunningCollectorCount));

        public string[] GetRunningCollectorsIDs() => DoRemoteFunction<string[]>(nameof(GetRunningCollectorsIDs));

        /// <summary>
        /// Gets a link to download a sentinelConfig.xer file to configure an Seldevel Anywhere Sentinel to authenticate to this controller.
        /// Generates a new config to use if sentinelUniqueID is null or this instance's ID if null
        /// </summary>
        public Task<string> GetSentinelConfigLink(string sentinelUniqueId)
        {
            return DoRemoteFunctionAsync<string>(nameof(GetSentinelConfigLink),sentinelUniqueId);
        }        
        
        /// <summary>
        /// Gets a link to download a sentinelConfig.xer file to configure an Seldevel Anywhere Sentinel to authenticate to this controller and "Auto Connect" in "Magnet Link" configuration mode.
        /// </summary>
        public Task<string> GetAutoSentinelConfigLink()
        {
            return DoRemoteFunctionAsync<string>(nameof(GetAutoSentinelConfigLink));
        }

        /// <summary>
        /// Send a link to download a magic sentinel configuration file to destinationEmail.  Returns null on success or an error message that should be localized and sent to the user on error.
        /// </summary>
        public Task<string> SendSentinelAutoConfigLink( string destinationEmail)
        {
            return DoRemoteFunctionAsync<string>(nameof(SendSentinelAutoConfigLink),destinationEmail);
        }

        /// <summary>
        /// Returns a progress info object that can be used over this Controller's Remoting interface for progress tracking.
        /// After this object has been allocated, the management of it is your responsibility, please release it
        /// after being done with it by calling its Dispose() method so that Controller won't have to allocate a new one again.
        /// </summary>
        public IProgressInfo CreateProgressInfo()
        {
            // The proxy returned from the server is bound to this instance's transport before it
            // is handed out. Without that binding, its remote calls would have no channel. The
            // caller owns the returned object and is expected to dispose it.
            ProgressInfoProxy proxy = DoRemoteFunction<ProgressInfoProxy>(nameof(CreateProgressInfo));
            proxy.SetTransport(Transport);
            return proxy;
        }

        /// <summary>
        /// Loads a serialized collector session as a new session.  Returns the ID assigned to the session.
        /// </summary>
        public async Task<string> LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newSessionID,string targetDescription)
        {
            return await DoRemoteFunctionAsync<string>(nameof(LoadPP2), fileBytes, loaderID, numOfSamples, importToDB,newSessionID,targetDescription);
        }

        /// <summary>
        /// Sends SavePP2 with default start and end times, which the server takes as no time
        /// range, since its SavePP2 takes five arguments.
        /// </summary>
        public Task<byte[]> RebuildConfig(string collectorID,int maxSampleCount, ILicense license)
            => SavePP2(collectorID, default(DateTime), default(DateTime), maxSampleCount, license);

        /// <summary>
        /// Saves a session as a PP2 file and return the PP2 as a byte array
        /// </summary>
        public Task<byte[]> SavePP2(string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount, ILicense license)
        {
            return DoRemoteFunctionAsync<byte[]>(nameof(SavePP2), collectorID, startTime, endTime, maxSampleCount,license);
        }

        /// <summary>
        /// Not supported for transmission of results in csv format over Remoting.
        /// </summary>
        public void SaveCsv(string collectorID, Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", WindowEventArgs focusRange = null)
        {
            // This always throws. A Stream argument cannot be passed to the controller through
            // this proxy.
            throw new InvalidOperationException();
        }

        public void ChangeDomain(int value) => DoRemoteFunction(nameof(ChangeDomain), value);

        /// <summary>
        /// Gets the settingsmetaui xml with a specified setting type to pass back to client
        /// </summary>
        public IMetaStuff GetSettingMetaUI(string metaUIType)
        {
            return DoRemoteFunction<IMetaStuff>(nameof(GetSettingMetaUI), metaUIType);
        }

        /// <summary>
        /// Save the server settings into magneto_settings.xml
        /// </summary>
        public void SaveMetaSettings(MetaSettings settings)
        {
            DoRemoteFunction(nameof(SaveMetaSettings), settings);
        }

        /// <summary>
        /// Gets the list of TargetDesignSpecs (target configurations) IFTP knows about
        /// </summary>
        public IBaseConfiguration[] GetConfigurations()
        {
            return DoRemoteFunction<IBaseConfiguration[]>(nameof(GetConfigurations));
        }

        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            return DoRemoteFunctionAsync<IEnumerable<ClientSentinelInfo>>(nameof(GetSentinels));
        }

        public Task<ClientSentinelInfo> CreateSentinel(string sentinelName)
        {
            return DoRemoteFunctionAsync<ClientSentinelInfo>(nameof(CreateSentinel), sentinelName);
        }

        public Task DeleteSentinel(string sentinelUniqueID)
        {
            return DoRemoteFunctionAsync(nameof(DeleteSentinel), sentinelUniqueID);
        }

        public Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID)
        {
            return DoRemoteFunctionAsync<SentinelInfoWithSessionCounts>(nameof(GetSentinelInfo), hubSentinelID);
        }

        /// <summary>
        /// Send an email containing a magic link that will cause the sentinel to download its configuration and connect to this Hub.
        /// </summary>
        public async Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail)
        {
            return await DoRemoteFunctionAsync<string>(nameof(SendSentinelMagicLink),sentinelUniqueID, destinationEmail);
        }

        /// <summary>
        /// Verify that a hub configuration link is valid and that the Hub on the other end is compatible.  Returns a "" on success or an
        /// English error message describing the problem.
        /// </summary>
        public Task<string> TestMagnetoConfiguration(string configUrl)
            => DoRemoteFunctionAsync<string>(nameof(TestMagnetoConfiguration), configUrl);

        /// <summary>
        /// Verify that a hub configuration link is valid for this Sentinel  Returns a "" on success or an
        /// English error message describing the problem.
        /// </summary>
        public Task<string> TestSentinelConfiguration(string configUrl)
            => DoRemoteFunctionAsync<string>(nameof(TestSentinelConfiguration), configUrl);

        /// <summary>
        /// Gets a stored targets summary that represents all stored targets and the CPLs
        /// for all target delegates. Returns null if there are no stored targets.
        /// </summary>
        public ISummary GetAllTargetsSummary()
        {
            return DoRemoteFunction<ISummary>(nameof(GetAllTargetsSummary));
        }

        /// <summary>
        /// Create a new, blank summary and return its unique identifier.
        /// Throws an {ArgumentException} if a summary with the given name already exists in the user database.
        /// </summary>
        public ISummary CreateNewSummary(string name)
        {
            return DoRemoteFunction<ISummary>(nameof(CreateNewSummary), name);
        }

        public ISummary CreateNewSummaryAutoNamed()
        {
            return DoRemoteFunction<ISummary>(nameof(CreateNewSummaryAutoNamed));
        }
        /// <summary>
        /// Returns details of all summaries for populating lists of available summaries to open.
        /// </summary>
        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            return DoRemoteFunction<List<ISummaryDetails>>(nameof(GetAllSummaryDetails));
        }

        /// <summary>
        /// Deletes all of the configured summaries AND ADHOCs in the system.
        /// </summary>
        public void DeleteAllSummaries()
            => DoRemoteFunction(nameof(DeleteAllSummaries));

        public IMetaStuff GetPacketTypeMeta(string genName)
        {
            return DoRemoteFunction<IMetaStuff>(nameof(GetPacketTypeMeta),genName);
        }

        public MetaSettings GetNewServerConfig()
        {
            return DoRemoteFunction<MetaSettings>(nameof(GetNewServerConfig));
        }

        /// <summary>
        /// Get a list of all HostStatDefs with all meta data (used by settings MetaUI)
        /// </summary>
        public Task<IHostStatDef[]> GetAllHostStatDefs()
        {
            return DoRemoteFunctionAsync<IHostStatDef[]>(nameof(GetAllHostStatDefs));
        }

        /// <summary>
        /// Gets the list of squad in the user database.
        /// </summary>
        public ISquad[] GetAllStoredSquads()
            => DoRemoteFunction<ISquad[]>(nameof(GetAllStoredSquads));

        /// <summary>
        /// Gets the currently running squad or null if we haven't opened one yet.
        /// </summary>
        public ISquad GetRunningSquad()
            => DoRemoteFunction<ISquad>(nameof(GetRunningSquad));

        /// <summary>
        /// Starts a new squad and returns it. Description can't be null.
        /// </summary>
        public ISquad StartNewSquad(string description)
            => DoRemoteFunction<ISquad>(nameof(StartNewSquad),description);

        /// <summary>
        /// Renames the existing active squad.
        /// </summary>
        public void RenameSquad(string description)
            => DoRemoteFunction(nameof(RenameSquad), description);

        /// <summary>
        /// Opens a selected squad.
        /// </summary>
        public OpenSquadResult OpenSquad(string squadGuid)
            => DoRemoteFunction<OpenSquadResult>(nameof(OpenSquad), squadGuid);

        /// <summary>
        /// Deletes the selected squad.
        /// </summary>
        public void DeleteSquad(string squadGuid)
            => DoRemoteFunction(nameof(DeleteSquad), squadGuid);

        /// <summary>
        /// Renames the selected squad.
        /// </summary>
        public void RenameOtherSquad(string squadGuid, string description)
            => DoRemoteFunction(nameof(RenameOtherSquad), squadGuid,description);

        /// <summary>
        /// Delete the given Summary from the database forever.
        /// </summary>
        public void DeleteSummary(string summaryUniqueID)
        {
            DoRemoteFunction(nameof(DeleteSummary), summaryUniqueID);
        }

        /// <summary>
        /// Find the summary identified by its unique identifier.  Make sure you verify
        /// the returned summary's  GUID the the one you were requesting and create the summary
        /// if it doesn't yet exist.
        /// </summary>
        public ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            return DoRemoteFunction<ISummary>(nameof(FindSummaryByUniqueID), summaryUniqueID);
        }

        public void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true) => DoRemoteFunction(nameof(IncrementAdHocLoadCycles), deleteThreshold, blocking);
        /// <summary>
        /// Returns information about the currently open collectors. May change its order as collections are changed.
        /// </summary>
        public ICollectorSessionData[] GetCollectorSessionData() => DoRemoteFunction<ICollectorSessionData[]>(nameof(GetCollectorSessionData));

        /// <summary>
        /// Close underlying collector for the given collector ID if there is one.
        /// </summary>
        public void CloseCollector(string collectorID)
        {
            // Only entries whose lookup finished successfully are searched. Calling Task.Result on
            // a pending or faulted entry would block or throw while the lock is held.
            CollectorProxy collectorRaw;
            lock (collectors)
            {
                collectorRaw = collectors.Values.Where(c=>c.Task.Status==TaskStatus.RanToCompletion).Where(x => x.Task.Result.CollectorID == collectorID).FirstOrDefault()?.Task.Result;
            }

            // A proxy that is not cached is treated as already Closed, so no close is attempted
            // for it locally.
            var status = collectorRaw?.GetStatus() ?? CollectorStatus.Closed;
            // A collector that is already Closed or Closing is skipped, so Close is never issued
            // twice for the same collector.
            if (collectorRaw != null && status != CollectorStatus.Closed && status != CollectorStatus.Closing)
            {
                var closeStatus = collectorRaw.Close(false);
            }
            // The remote CloseCollector call runs whether or not a local proxy was found.
            DoRemoteFunction(nameof(CloseCollector), collectorID);
        }

        public Task ClearAssistant(string collectorID)
        {
            // The blocking close runs on a thread-pool thread, so the returned task completes when
            // CloseCollector returns.
            return Task.Run(() => CloseCollector(collectorID));
        }
        /// <summary>
        /// Closes the active squad and opens no squad.
        /// </summary>
        public void CloseDownSquad()
        {
            DoRemoteFunction(nameof(CloseDownSquad));
        }

        /// <summary>
        /// Closes the undlerying gathering collectors.
        /// </summary>
        public void CloseCollectors()
        {
            ICollector[]  collectorsRaw;

            // The completed proxies are copied to an array under the lock. The status checks and
            // Close calls, which are remote round trips, then run after the lock is released and
            // don't hold up other dictionary users.
            lock (collectors)
            {
                collectorsRaw = collectors.Values.Where(c=>c.Task.Status == TaskStatus.RanToCompletion).Select(c=>c.Task.Result).ToArray();
            }
            foreach (var collectorRaw in collectorsRaw)
            {
                var status = collectorRaw?.GetStatus() ?? CollectorStatus.Closed;
                if (collectorRaw != null && status != CollectorStatus.Closed && status != CollectorStatus.Closing)
                {
                    // autoCloseAsCrash is passed as true here. The single close in CloseCollector
                    // passes false instead.
                    var closeStatus = collectorRaw.Close(true);
                }

            }

            // The server-side close runs after every cached proxy has been asked to close, and it
            // runs even when the cache is empty.
            DoRemoteFunction(nameof(CloseCollectors));

        }
        /// <summary>
        /// Sets the local aggregator engine to automatic rollup monitoring. If it is not yet started it resumes rollup progress where it left off last.
        /// May return null if the aggregating hasn't started yet. The IProgressInfo is disposed internally so the caller shouldn't dispose it themselves.
        /// </summary>
        public IProgressInfo GetAggregationProcessInfo()
        {
            return DoRemoteFunction<IProgressInfo>(nameof(GetAggregationProcessInfo));
        }
        /// <summary>
        /// Pauses all running collectors.
        /// </summary>
        public void PauseAllRunningCollectors()
            => DoRemoteFunction(nameof(PauseAllRunningCollectors));

        /// <summary>
        /// Gets the target design specification with the given config ID. Returns null if configID is null or not found.
        /// </summary>
        public IBaseConfiguration GetConfiguration(string configID)
        {
           return DoRemoteFunction<IBaseConfiguration>(nameof(GetConfiguration),configID);
        }

        /// <summary>
        /// Returns the configuration ID of the default target design spec.
        /// </summary>
        public string GetDefaultConfigID()
        {
            return DoRemoteFunction<string>(nameof(GetDefaultConfigID));
        }

        public TimeSpan GetDefaultTraceInterval()
        {
            return DoRemoteFunction<TimeSpan>(nameof(GetDefaultTraceInterval));
        }

        /// <summary>
        /// Adds an existing host (in the given collector) to an existing summary so that it will share targets and delegate code with other targets in it.
        /// </summary>
        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
           DoRemoteFunction(nameof(AddHostToSummary), summaryUniqueID, collectorID, hostID);
        }

        /// <summary>
        /// REturns version of this executing program as a string. This value only gets set on startup of the executable, so it will not change during execution
        /// of the server or Form application that is hosting this server instance.
        /// </summary>
        public string GetServerVersion()
        {
            return DoRemoteFunction<string>(nameof(GetServerVersion));
        }

        /// <summary>
        /// Returns an array of strings that is the results of a database integrity check, typically used only to give the user feedback for debugging and reassurance after
        /// operations that change the underlying database). The results array is empty if no problems were found.
        /// </summary>
        public string[] GetDatabaseIntegrity()
        {
            return DoRemoteFunction<string[]>(nameof(GetDatabaseIntegrity));
        }

        public ExceptionBundle CreateSupportTicketExceptionBundle()
        {
            return DoRemoteFunction<ExceptionBundle>(nameof(CreateSupportTicketExceptionBundle));
        }
    }
}
