using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net;
using Remoting;
using Utils;
using MetaUI;
using Seldevel.Model;
using Seldevel.Commands;
using Seldevel.Settings;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.NetUtil;
using Seldevel.Persistence;

namespace CoreLib
{
    public partial class StreamLoader : RemotableService, IPingServer, IDisposable
    {
        #region Public Methods

        public TimeSpan GetDefaultTraceInterval()
        {
            return DefaultTraceInterval;
        }

        private ComponentConverter InsertDisk(CollectorMode currentFilter, string logMap = null, 
            long idToken = 0, string lastTimer = null, string namesHeader = null, long variableHandle = 0) //collectorSessionID, magnetoID, hubMagnetoSessionID, sentinelID, hubSentinelID
		{
			// Every event handler is attached before the collector is published to any dictionary
			// or callback, so no status or configuration change is missed.
			var lListService = new ComponentConverter(this, aspectLoader, base.Transport, currentFilter, logMap, idToken);
            lListService.TraceInterval = DefaultTraceInterval;
            lListService.SetConfiguration(DefaultConfigurationID);
            lListService.FindConfig += NavigateContext;
            lListService.TraceHopEvent += QuoteDirectory;
            lListService.SaveMethod += AllocateDirectory;
            lListService.TraceCompleteEvent += PublishAssembly;
            lListService.BatchBuildRegistry += UpdateNetwork;
            lListService.ChangeAssembly += ClearDevice;
            lListService.ConfigurationChanged += RemoveNode;
            lListService.TraceIntervalChanged += CloseCondition;

            // Sentinel collectors go into axr and all other modes go into Collectors. Lookups that
            // only read Collectors (CleanWindow, SaveNode, CollectorCount,
            // PauseAllRunningCollectors) therefore never see Sentinel collectors.
            if (currentFilter == CollectorMode.Sentinel)
            {
                this.components.TryAdd(lListService.CollectorID, lListService);
            }
            else
            {
                this.Collectors.TryAdd(lListService.CollectorID, lListService);
            }

            // Magneto collectors get -1 here and every other mode gets 0.
            if (currentFilter == CollectorMode.Magneto)
            {
                lListService.Entities.Routes.DisposeAddin(-1);
            }
            else
            {
                lListService.Entities.Routes.DisposeAddin(0);
            }

            // awz is invoked with the collector already registered and wired to events, but before
            // the mode-specific IDs are assigned below.
            toggleDeployment?.Invoke(lListService);

			// The ID checks run after the collector has been added to its dictionary. If one of
			// them throws, the collector stays registered even though setup never finished.
			if (currentFilter == CollectorMode.Magneto)
            {
                if (string.IsNullOrEmpty(namesHeader))
                {
                    throw new Exception(@"sentinelID parameter can't be null or empty when mode is CollectorMode.Magneto.");
                }

                if (string.IsNullOrEmpty(lastTimer))
                {
                    throw new Exception(@"magnetoID parameter can't be null or empty when mode is CollectorMode.Magneto.");
                }

                lListService.SentinelID = namesHeader;
                lListService.HubSentinelID = variableHandle;
                lListService.MagnetoID = lastTimer;

                this.magHubService.SetupCollectorAsMagneto(lListService);
            }
            else if(currentFilter == CollectorMode.Sentinel)
            {
                if (string.IsNullOrEmpty(namesHeader))
                {
                    throw new Exception(@"sentinelID parameter can't be null or empty when mode is CollectorMode.Sentinel.");
                }

                lListService.SentinelID = namesHeader;
                lListService.HubSentinelID = variableHandle;
                this.magHubService.SetupCollectorAsSentinel(lListService);
            }


            return lListService;
		}
        
        /// <summary>
        /// A configuration change re-saves the session row so the stored ConfigID follows the
        /// collector. An ID that no longer resolves to a collector is ignored.
        /// </summary>
        private void RemoveNode(IConfigurationChangedArgs currentFilter)
        {
            var lISTID = this.DeployNode(currentFilter.CollectorID);
            if (lISTID != null) 
                this.ConnectDevice(lISTID);
        }

        /// <summary>
        /// A trace interval change re-saves the session row so the stored interval in milliseconds
        /// stays current.
        /// </summary>
        private void CloseCondition(ITraceIntervalChangedArgs currentFilter)
        {
            var lISTID = this.DeployNode(currentFilter.CollectorID);
            if (lISTID != null) 
                this.ConnectDevice(lISTID);
        }
        
        public bool HasAnyCollectors()
        {
            return this.Collectors?.Count > 0;
        }

        public void ThrowTextException()
        {
            // This is just used for testing
            try
            {
                throw new Exception(@"This is a test thrown from within the StreamLoader.cs in the ILCore Server assembly.");
            }
            catch (Exception ex)
            {
                this.changeAssembly.Invoke(ex);
            }
        }

        public int CollectorCount()
        {
            return Collectors?.Count ?? 0;
        }

        public int RunningCollectorCount()
        {
            return Collectors?.Count(currentFilter => currentFilter.Value.Status == CollectorStatus.Running) ?? 0;
        }

        /// <summary>
        /// Writes the collector's configuration, interval and running state to squad storage. It
        /// returns without saving when the collector is not a Sentinel and no local squad record
        /// (awh) exists.
        /// </summary>
        private void ConnectDevice(ComponentConverter currentFilter)
        {
            // Save or update session info
            if (currentFilter.asq != CollectorMode.Sentinel && this.firstSquad == null)
                return;

            // Sentinel collectors are stored against the sentinel squad's record and every other
            // mode against the local squad's record. The early return above means awh can only be
            // null here when the mode is Sentinel.
            var lSquadDbId = currentFilter.asq == CollectorMode.Sentinel ? 
                secondSquad.DbID : firstSquad.DbID;

            // A null configuration is stored as the all-zero GUID string so the record always
            // carries a ConfigID. The trace interval is truncated to whole milliseconds, so 1.5 s
            // is stored as 1500.
            var lSessionInfo = new SquadSession
            {
                ConfigID = currentFilter.ConfigurationID ?? Guid.Empty.ToString(), 
                TraceInterval = (int) currentFilter.GetTraceInterval().TotalMilliseconds, 
                SquadDbID = lSquadDbId, 
                SessionID = currentFilter.SessionID, 
                RunningState = currentFilter.Status == CollectorStatus.Running ? 1 : 0
            };

            // RunningState holds 1 for Running and 0 for every other status except AdminPaused,
            // which overrides it to 2. This check must come after the initializer, or the 0 would
            // overwrite it.
            if (currentFilter.Status == CollectorStatus.AdminPaused)
                lSessionInfo.RunningState = 2;

            this.serverType.SquadStorage.ViewOutline(lSessionInfo);
        }

        #endregion

        #region IHubServer Members

        public ICollector GetCollectorByID(string collectorID)
		{
            return collectorID != null ? DeployNode(collectorID) : null;
		}

        public Task<ICollector> GetCollectorByIDAsync(string collectorID)
        {
            return Task.FromResult<ICollector>(GetCollectorByID(collectorID));
        }


        public string GetCollectorIDBySessionID(string sessionID)
        {
            return CleanWindow(sessionID)?.CollectorID;
        }

        public ComponentConverter GeneratePath(string currentFilter) 
        {
            return CleanWindow(currentFilter);
        }

        public async Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID, TimeSpan traceInterval, long sentinelID, bool waitForFirstTrace)
        {
            var lListService = this.RegisterDevice(targetDescription, null, null, configID, traceInterval, null, 0, CollectorMode.Sentinel, null, sentinelID.ToString(), sentinelID, false); //do not auto start

            return lListService.CollectorID;
        }

        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            var lListService = RegisterDevice(targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, 0, CollectorMode.Local, null, null, 0, autoStart); // autoStart

            return lListService.CollectorID;
        }

        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return Task.FromResult(CreateNewTrace(targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart));
        }

        /// <summary>
        /// Central creation path for new traces. The order is: remove any stale session with the
        /// same ID, build the collector, apply configuration and interval, create the persisted
        /// session, start if requested, save state, then register with awg for every mode except
        /// Sentinel.
        /// </summary>
        private ComponentConverter RegisterDevice(string currentFilter, IPAddress logMap, string idToken, string lastTimer, TimeSpan namesHeader, string variableHandle, 
            long previousWindow, CollectorMode fontMap, string previousFilter, string managerList, long parentSession, bool wrapperCollection) //collectorSessionID, magnetoID, hubMagnetoSessionID, sentinelID, hubSentinelID
        {
            // If a session exists with the same session ID, assume it is a session load
            // and cleanup existing session with that ID. This should prevent somewhat
            // multiple session instances running, with possible background threads
            // interacting with the same session, which must be avoided.
            if (!string.IsNullOrEmpty(variableHandle) && IsPersistenceInitialized())
            {
                var lMessageId = this.DeleteSession(variableHandle);
            }

            var lListService = InsertDisk(fontMap, variableHandle, previousWindow, previousFilter, managerList, parentSession); //variableHandle optional sessionID, previousFilter optional in magneto mode, managerList optional in sentinel mode

            if (lastTimer != null)
                lListService.SetConfiguration(lastTimer);

            lListService.DisposeAddin.OriginalTarget = currentFilter;

            // A zero or negative interval keeps the default set in InsertDisk.
            if (namesHeader > TimeSpan.Zero)
                lListService.TraceInterval = namesHeader;

			ActionQueue lActionPacket = null;
			if (IsPersistenceInitialized())
			{
                // Start here a new session on the server. Store start time of session in database here.
				lActionPacket =  this.serverType.DisconnectImage(lListService.SessionID, currentFilter, previousFilter, managerList, parentSession, previousWindow, fontMap); //previousSessionID, managerList, previousFilter, parentSessionReferenceID, parentSessionDBID, managerDBID
                lActionPacket.OriginalTarget = currentFilter;

                // Hub-paired sessions (Sentinel and Magneto) are always persisted locally. Local
                // sessions take their mode from the ad-hoc server setting, where true maps to mode
                // 1 and false to mode 0.
                if (fontMap == CollectorMode.Sentinel || fontMap == CollectorMode.Magneto)
                {
	                lActionPacket.ChangePath(SessionPersistenceMode.PersistLocally);
                }
                else
                {
                    var lMode = (SessionPersistenceMode) (SettingStorage.GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode ? 1 : 0);
                    lActionPacket.ChangePath(lMode);
                }

                var lDestinationMode = (DynamicDnsMode) SettingStorage.GetServerSettings().DynamicDnsSettings.UpdateMode;
                lActionPacket.RegisterMenu(lDestinationMode);

				lListService.AggregateRequests = this.serverType.AggregateSampleRequests;
			}
			// lActionPacket is null here when persistence is not initialized, and the collector
			// receives it that way.
			lListService.ViewOutline(lActionPacket);

            lListService.NavigateContext(currentFilter, logMap, idToken); //server, server address, access token
                
			// When persistence is not initialized, lActionPacket is null here, so this call fails
			// for Sentinel and Magneto modes. It runs under a lock on Entities so the entity set
			// is not changed while it is read together with Hosts.
			if (fontMap == CollectorMode.Sentinel || fontMap == CollectorMode.Magneto)
			{
				lock (lListService.Entities)
				{
					lActionPacket.RebuildConfig(lListService.Entities, lListService.Hosts);
				}
			}
                

            // The collector starts only when the caller asks for it. Sentinel traces created
            // through CreateNewTraceOnSentinel always pass false.
            if (wrapperCollection)
            {
				// Start the actual trace
				lListService.Start();
            }

            //session needs to be saved no matter which mode
			ConnectDevice(lListService);

            // Add this session to the active sessions in the ServerMemory
            if (fontMap != CollectorMode.Sentinel)
                this.outlineSerializer?.DisposeAddin(lListService, lListService.ClearAssistant);

            return lListService;
		}

        public string LoadSession(string sessionID)
        {
            return FormatProject(sessionID)?.CollectorID;
        }

        private ComponentConverter FormatProject(string currentFilter, bool logMap = true)
        {
            if (!IsPersistenceInitialized())
            {
                throw new Exception(@"Sessions database has not been initialized.");
            }

            // Check if the collector is already loaded in the server
            foreach (var key in Collectors.Concat(components))
            {
                if (currentFilter.Equals(key.Value.SessionID, StringComparison.OrdinalIgnoreCase))
                    return key.Value;
            }

            // Retrieve the saved session and create the collector
            var lActionPacket = this.serverType.SaveMethod(currentFilter, false);
            if (lActionPacket == null) 
                return null;

            // A stored Sentinel session whose SentinelID matches, ignoring case, the currently
            // connected sentinel's unique ID is not loaded, and null is returned. When no client
            // is connected, the comparison is made against the empty string.
            if (lActionPacket.CollectorMode == CollectorMode.Sentinel)
            {
                string salt = lActionPacket.SentinelID;
                string password = this.magHubService?.SentinelClient?.SentinelUniqueID ?? String.Empty;
                if (salt.Equals(password, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.WriteLine($@"StreamLoader::RetrieveSavedSession - lActionPacket.CollectorMode = CollectorMode.Sentinel, lActionPacket.SentinelID = {lActionPacket.SentinelID
                        }, client.SentinelUniqueID = {magHubService?.SentinelClient?.SentinelUniqueID}, hubSentinel.ConnectionState = {magHubService?.SentinelClient?.ConnectionState}, ");
                    return null;
                }
            }

            // The same rule applies to Magneto sessions, using the Magneto client's unique ID.
            if (lActionPacket.CollectorMode == CollectorMode.Magneto)
            {
                string salt = lActionPacket.MagnetoID;
                string password = this.magHubService?.MagnetoClient?.MagnetoUniqueID ?? String.Empty;
                if (salt.Equals(password, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.WriteLine($@"StreamLoader::RetrieveSavedSession - lActionPacket.CollectorMode = CollectorMode.Magneto, lActionPacket.MagnetoID = {lActionPacket.MagnetoID
                        }, client.MagnetoUniqueID = {magHubService?.MagnetoClient?.MagnetoUniqueID}, magnetoClient.ConnectionState = {magHubService?.MagnetoClient?.ConnectionState}, ");
                    return null;
                }
            }


            var lListService = InsertDisk(lActionPacket.CollectorMode, lActionPacket.SessionID,
                lActionPacket.HubSessionID, lActionPacket.MagnetoID, lActionPacket.SentinelID, lActionPacket.HubSentinelID
                    ); //for Magneto (magnetoID, hubMagnetoSessionID, sentinelID, hubSentinelID), for Sentinel (sentinelID , hubSentinelID)
			lListService.AggregateRequests = this.serverType.AggregateSampleRequests;
            lListService.DetachPackage(lActionPacket);
            // logMap controls whether the loaded state is written back to squad storage straight
            // away.
            if(logMap)
                ConnectDevice(lListService);

            // A non-null result is passed to the collector through PublishEditor. Only a null
            // result lets awq trigger AllocateContext.
            var environmentException = this.serverType.AggregateSampleRequests.PublishAssembly(lListService.DisposeAddin.DbID);

            if (environmentException == null)
            {
                if(flag)
                    AllocateContext(lListService);
            }
            else
            {
                lListService.PublishEditor(environmentException);
            }

            if (lActionPacket.CollectorMode != CollectorMode.Sentinel)
                this.outlineSerializer?.DisposeAddin(lListService, lListService.ClearAssistant);

            return lListService;
        }

        public void NavigateContext(ICollectorStatusEventArgs currentFilter, ComponentConverter logMap)
        {
            if (currentFilter.NewStatus == CollectorStatus.Closed)
            {
                ComponentConverter l;

                // Make sure an old running collector is not disposed while it might still be active
                if (logMap.asq != CollectorMode.Sentinel)
                {
                    if (this.Collectors.TryRemove(currentFilter.CollectorID, out l))
                    {
                        // Mark the session as being unconnected, so the next time this collector is loaded it 
                        // will not get deleted if no new session state information is received
                        if (this.firstSquad != null)
                            this.serverType.SquadStorage.TestDeployment(logMap.SessionID, this.firstSquad.DbID);
                    }

                }
                else
                {
                    // Sentinel sessions are marked unconnected against the sentinel squad record
                    // whether or not the remove succeeded.
                    var result = this.components.TryRemove(currentFilter.CollectorID, out l);

                    // Mark the session as being unconnected, so the next time this collector is loaded it 
                    // will not get deleted if no new session state information is received
                    this.serverType.SquadStorage.TestDeployment(logMap.SessionID, this.secondSquad.DbID);
                }
            }
            else
            {
                // Any status other than Closed is saved as the collector's current running state.
                ConnectDevice(logMap);
            }

            // Eventing works only from Magneto, for Sentinel, the trace data flows to the paired collector
            if (logMap.asq != CollectorMode.Sentinel)
                collectionStatusEvent?.Invoke(currentFilter);
        }

        #pragma warning disable 1998
        public async Task<byte[]> SavePP2(string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount, 
            ILicense license)
        {
            // A zero sample count or an unknown collector returns null, with no export.
            var lSampleCount = this.ClearAssistant(collectorID);
            if (lSampleCount == 0)
                return null;

            var lLazyCollector = this.DeployNode(collectorID);
            if (lLazyCollector == null)
                return null;

            // When license is null, no licensing check is perform
            return this.argumentDescription.Initialize(this.ConfigurationPath(lLazyCollector.ConfigurationID), new ExportDataParams(lLazyCollector, startTime, endTime, maxSampleCount, license));
        }
        #pragma warning restore 1998

        public void SaveCsv(string collectorID, Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", 
            WindowEventArgs focusRange = null)
        {
            this.DeployNode(collectorID).ProcessCommand(csvDataStream, wideFormat, dateFormat, focusRange);
        }


        public IProgressInfo CreateProgressInfo()
        {
            var lProgressInfo = new ProgressInfo(base.Transport);
            this.progressInfos.Add(lProgressInfo.LoaderID, lProgressInfo);

            // The progress entry stays in axw for one second after completion, so clients polling
            // DetachPackage can still read the final state before it is removed.
            lProgressInfo.CurrentOperationsCompleted += async () =>
            {
                await Task.Delay(1000).ConfigureAwait(false);
                progressInfos.Remove(lProgressInfo.LoaderID);
            };

            // Cancelling the token detaches the progress object.
            var lCancelTokenRegistration = lProgressInfo.CancelTokenSource.Token.Register(() => lProgressInfo.Detach());

            return lProgressInfo;
        }

        public ProgressInfo DetachPackage(string currentFilter)
        {
            ProgressInfo lProgressInfo;
            this.progressInfos.TryGetValue(currentFilter, out lProgressInfo);
            return lProgressInfo;
        }

        #pragma warning disable 1998
        public async Task<string> LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, 
            string newSessionID, string targetDescription)
        {
            SerializationException lAssetMiddleware = null;
            OutlineDeserializer lOutlineDeserializer = null;
            PCapParser lPCapParser = null;
            var lSerializationResultCode = SerializationReturnCode.ReadSnapshotFailed;

            try
            {
                // The loader ID must come from an earlier CreateProgressInfo call. Otherwise the
                // catch below reports an invalid-format result.
                var lProgressInfo = DetachPackage(loaderID);
                if (lProgressInfo == null)
                {
                    throw new Exception(@"ProgressInfo object was not create with CreateProgressInfo call.");
                }

                lOutlineDeserializer = new OutlineDeserializer(fileBytes, outlineSerializers, importToDB ? this.CreateSessionPersistence() : null, newSessionID, numOfSamples, targetDescription);
                lPCapParser = new PCapParser(fileBytes, outlineSerializers, importToDB ? this.CreateSessionPersistence() : null);
                if (!importToDB)
                    lOutlineDeserializer.HoldInMemory = lPCapParser.HoldInMemory = sessionID => InsertDisk(CollectorMode.Local, sessionID);

                // The two parsers run one after the other: when outline deserialization finishes
                // it starts the pcap parser, and the parser's completion completes the progress
                // entry.
                lOutlineDeserializer.OperationCompleted += () =>
                {
                    lPCapParser.currentFilter();
                };


                lPCapParser.OperationCompleted += () =>
                {
                    lProgressInfo.CurrentOperationsCompleted();
                };


                lOutlineDeserializer.ProgressUpdate += (progressPct, _) => lProgressInfo.Check(progressPct, SessionProgress.OperationExecuting.ObserveX(1));
                lPCapParser.ProgressUpdate += (progressPct, _) => 
                    lProgressInfo.Check(progressPct, SessionProgress.OperationExecuting.ObserveX(1));

                lSerializationResultCode = await lOutlineDeserializer.Invoke(lProgressInfo.CancelTokenSource.Token);

                // Only a ReadPCAP result is treated as a trace. Every other code, including
                // failures, is reported as a snapshot.
                var lFilePacketType = lSerializationResultCode == SerializationReturnCode.ReadPCAP ? MimeType.Trace : MimeType.Snapshot;

                lAssetMiddleware = null;
                if (lProgressInfo.CancelTokenSource.Token.IsCancellationRequested)
                {
                    lAssetMiddleware = SerializationException.SerializeOperationCancelled();
                }
                else
                {
                    // A failed read completes the progress entry immediately. A successful
                    // snapshot read is reported as 100 percent instead, because pcap completion
                    // signals the end only on the pcap path.
                    if (lSerializationResultCode != SerializationReturnCode.ReadPCAP)
                    {
                        lAssetMiddleware = lOutlineDeserializer.DynamicContext;
                        if (lAssetMiddleware.Failed)
                        {
                            lProgressInfo.CurrentOperationsCompleted();
                        }
                        else
                        {
                            lProgressInfo.Check(100);
                        }
                    }
                    else
                    {
                        lAssetMiddleware = lPCapParser.SerializationException;
                        if(lAssetMiddleware.Failed)
                            lProgressInfo.CurrentOperationsCompleted();
                    }
                }

                // The new session ID comes from whichever reader handled the file.
                var lSession = lSerializationResultCode != SerializationReturnCode.ReadPCAP ? 
                    lOutlineDeserializer.JA.NewSessionID : lPCapParser.NewSessionID;

                return aax(lFilePacketType, lSession, lAssetMiddleware);

            }
            catch (Exception ex)
            {
                Trace.WriteLine(@"Exception while loading session file. " + ex.Message);
                var lValidationException = SerializationException.SerializeInvalidPP2Format();
                return aax(MimeType.Invalid, null, lValidationException);
            }
        }
        #pragma warning restore 1998

        #endregion

        #region Private Properties

        private bool OrderAction(uint currentFilter, bool logMap)
        {
            return true;
        }

        public ComponentConverter CleanWindow(string currentFilter)
        {
            // Matching is exact and case-sensitive, unlike the session ID comparisons elsewhere,
            // and only Collectors is searched, not axr.
            return Collectors.Where(keyValuePair => keyValuePair.Value.BuildCondition().Equals(currentFilter, StringComparison.Ordinal)).Select(keyValuePair => keyValuePair.Value).FirstOrDefault();
        }

        /// <summary>
        /// Looks up Collectors first, then axr. Returns null when the ID is in neither.
        /// </summary>
        public ComponentConverter DeployNode(string currentFilter)
        {
            ComponentConverter lLazyCollector;
            Collectors.TryGetValue(currentFilter, out lLazyCollector);

            if(lLazyCollector == null)
                components.TryGetValue(currentFilter, out lLazyCollector);

            return lLazyCollector;
        }

		public bool ContainsCollectorKey(string collectorID)
		{
			return this.Collectors.ContainsKey(collectorID);
		}

		/// <summary>
		/// Closes a collector with false, so nothing is saved to the database. An unknown ID throws
		/// only when logMap is true and is otherwise ignored.
		/// </summary>
		protected void UnregisterCondition(string currentFilter, bool logMap = false)
		{
			if (this.Collectors.ContainsKey(currentFilter))
			{
				var lActionPacket  = Collectors[currentFilter].Close(false);//false's meaning no need to save to db
			}
            else if (components.ContainsKey(currentFilter))
            {
                components[currentFilter].Close(false);
            }
            else
			{
				if (logMap)
                    throw new Exception(@"The provided collector id (sessionID) could not be found, no collector has been closed.");
			}
		}

        public long GetSampleCountForSession(string sessionID)
        {
            return this.serverType.ClearAssistant(sessionID);
        }

		public ISessionSnapshot [] GetAllStoredSessions()
		{
			return DetachReference();
		}

		public Task<ISessionSnapshot []> GetAllStoredSessionsAsync()
		{
			return Task.FromResult(GetAllStoredSessions());
		}

		private ISessionSnapshot[] DetachReference()
		{
            if (!IsPersistenceInitialized())
            {
                throw new Exception(@"Sessions database has not been initialized.");
            }

			var lSnapshot = this.serverType.ChangeDomain();
			// ToDictionary throws if two loaded collectors share a session ID.
			var lDictionary = Collectors.Values.Concat(components.Values).ToDictionary(currentFilter => currentFilter.SessionID, logMap => logMap);
			foreach (var p in lSnapshot)
			{
				var lSessionState = SessionState.Unknown;
				if (lDictionary.ContainsKey(p.SessionID))
				{
					var currentFilter = lDictionary[p.SessionID];
					if (currentFilter.Status == CollectorStatus.Running)
						lSessionState = SessionState.Active;
                    else if (currentFilter.Status == CollectorStatus.Paused)
                        lSessionState = SessionState.Pause;
				}

				// A stored session with no loaded running or paused collector shows as
				// LoggingPaused when it is ad hoc and as Stopped otherwise.
				if (lSessionState == SessionState.Unknown)
					lSessionState = p.PersistenceMode == SessionPersistenceMode.AdHoc ? SessionState.LoggingPaused : SessionState.Stopped;

				p.State = lSessionState;
			}
			return lSnapshot;
		}

        public bool HasStoredSessions()
        {
            return this.serverType.RebuildConfig();
        }

		//Cleanup AdHoc Sessions
		//if blocking, no cancellation token is available
		public void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true)
		{
            if (!IsPersistenceInitialized())
            {
                throw new Exception(@"Sessions database has not been initialized.");
            }

            void RunCleanup()
			{
				this.serverType.BatchBuildRegistry(deleteThreshold);                
			}

			// The non-blocking path runs cleanup in the background without waiting for it, so any
			// exception it throws is not seen here.
			if (blocking)
			{
                RunCleanup();
			}
			else
			{
				var task = Task.Run(() => RunCleanup());
			}
		}

        public void DisableActivator()
        {
            this.aspectLoader.ChangeAssembly();
        }

        public ICollector[] SaveNode()
        {
            var lList = new List<ICollector>();
            foreach (var l in Collectors)
            {
                var lValue = l.Value;
                if(lValue.Status != CollectorStatus.Undefined)
                    lList.Add(lValue);
            }
            return lList.ToArray();
        }

        public void PauseAllRunningCollectors()
        {
            foreach (var lCollector in Collectors.Values.ToList())
            {
                // Check that the currently running collector is not null
                if (lCollector != null)
                {
                    // If it is running, then pause
                    if (lCollector.Status == CollectorStatus.Running)
                        lCollector.Pause();
                }
            }
        }

        public string[] GetRunningCollectorsIDs()
        {
            return Collectors.Values.Where(currentFilter => currentFilter.Status == CollectorStatus.Running).Select(currentFilter => currentFilter.CollectorID).ToArray();
        }

        #pragma warning disable 1998
        public async Task<string> DeleteSessionAsync(string sessionID)
        {
            return DeleteSession(sessionID);
        }
        #pragma warning restore 1998

        public string DeleteSession(string sessionID)
		{
            if (!IsPersistenceInitialized())
            {
                throw new Exception(@"Sessions database has not been initialized.");
            }

            //collector does not need to be running, in fact deleting a paused session is the streamloader intended logic
            var lLazyCollector = Collectors.Values.FirstOrDefault(currentFilter => currentFilter.SessionID.Equals(sessionID, StringComparison.OrdinalIgnoreCase));
            if(lLazyCollector != null)
                this.UnregisterCondition(lLazyCollector.CollectorID);
            
			return this.serverType.LoadVector(sessionID);
		}

        public IMetaStuff GetSettingMetaUI(string metaUIType)
        {
            return SettingStorage?.GetServerMetaStuff(metaUIType);
        }

        public void SaveMetaSettings(MetaSettings settings)
        {
            var lServerSettings = new ServerSettings();
            settings.Save(lServerSettings);
            SettingStorage.SaveServerSettings(lServerSettings);

            RebuildToolbox();
        }

        private void RebuildToolbox()
        {
            var lServerConfiguration = SettingStorage.GetServerConfiguration();

            // New defaults are read first, then every collector re-applies its own configuration
            // ID so changed settings take effect. Listeners and hub clients are notified last.
            this.DefaultConfigurationID = lServerConfiguration.ID;
            this.DefaultTraceInterval = lServerConfiguration.Engine.TraceInterval;

            foreach (var currentFilter in Collectors)
            {
                currentFilter.Value.SetConfiguration(currentFilter.Value.ConfigurationID);
            }

            this.settingsChangedEvent?.Invoke(new SettingsChangedEventArgs());
            magHubService.UpdateMagHubClients();
        }

        public IBaseConfiguration[] GetConfigurations()
        {
            return SettingStorage.GetServerConfigurations();
        }

		public Task<ISentinelConnectionInfo> GetSentinelConnectionInfo()
		{
            var info = new SentinelConnectionInfo
            {
                ConnectionState = this.magHubService?.SentinelClient?.ConnectionState ?? 0,
                LastConnectionErrorMessage = magHubService?.SentinelClient?.LastConnectionErrorMessage,
                OpenSentinelSessions = this.components.Count
            };

            return Task.FromResult<ISentinelConnectionInfo>(info);
		}

		public Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo()
		{
            var info = new MagnetoConnectionInfo
            {
				ConnectionState = this.magHubService?.MagnetoClient?.ConnectionState ?? 0,
                LastConnectionErrorMessage = magHubService?.MagnetoClient?.LastConnectionErrorMessage,
                OpenMagnetoSessions = this.Collectors.Count(currentFilter => currentFilter.Value.asq == CollectorMode.Local)
            };

            return Task.FromResult<IMagnetoConnectionInfo>(info);
		}
		#endregion
	}
}
