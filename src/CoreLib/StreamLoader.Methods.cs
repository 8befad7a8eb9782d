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

        private ComponentConverter InsertDisk(CollectorMode mode, string sessionID = null, 
            long hubSessionID = 0, string magnetoID = null, string sentinelID = null, long hubSentinelID = 0)
		{
			// Every event handler is attached before the collector is published to any dictionary
			// or callback, so no status or configuration change is missed.
			var collector = new ComponentConverter(this, aspectLoader, base.Transport, mode, sessionID, hubSessionID);
            collector.TraceInterval = DefaultTraceInterval;
            collector.SetConfiguration(DefaultConfigurationID);
            collector.FindConfig += NavigateContext;
            collector.TraceHopEvent += QuoteDirectory;
            collector.SaveMethod += AllocateDirectory;
            collector.TraceCompleteEvent += PublishAssembly;
            collector.BatchBuildRegistry += UpdateNetwork;
            collector.ChangeAssembly += ClearDevice;
            collector.ConfigurationChanged += RemoveNode;
            collector.TraceIntervalChanged += CloseCondition;

            // Sentinel collectors go into components and all other modes go into Collectors. Lookups that
            // only read Collectors (CleanWindow, SaveNode, CollectorCount,
            // PauseAllRunningCollectors) therefore never see Sentinel collectors.
            if (mode == CollectorMode.Sentinel)
            {
                this.components.TryAdd(collector.CollectorID, collector);
            }
            else
            {
                this.Collectors.TryAdd(collector.CollectorID, collector);
            }

            // Magneto collectors get -1 here and every other mode gets 0.
            if (mode == CollectorMode.Magneto)
            {
                collector.Entities.Routes.DisposeAddin(-1);
            }
            else
            {
                collector.Entities.Routes.DisposeAddin(0);
            }

            // toggleDeployment is invoked with the collector already registered and wired to events, but before
            // the mode-specific IDs are assigned below.
            toggleDeployment?.Invoke(collector);

			// The ID checks run after the collector has been added to its dictionary. If one of
			// them throws, the collector stays registered even though setup never finished.
			if (mode == CollectorMode.Magneto)
            {
                if (string.IsNullOrEmpty(sentinelID))
                {
                    throw new Exception(@"sentinelID parameter can't be null or empty when mode is CollectorMode.Magneto.");
                }

                if (string.IsNullOrEmpty(magnetoID))
                {
                    throw new Exception(@"magnetoID parameter can't be null or empty when mode is CollectorMode.Magneto.");
                }

                collector.SentinelID = sentinelID;
                collector.HubSentinelID = hubSentinelID;
                collector.MagnetoID = magnetoID;

                this.magHubService.SetupCollectorAsMagneto(collector);
            }
            else if(mode == CollectorMode.Sentinel)
            {
                if (string.IsNullOrEmpty(sentinelID))
                {
                    throw new Exception(@"sentinelID parameter can't be null or empty when mode is CollectorMode.Sentinel.");
                }

                collector.SentinelID = sentinelID;
                collector.HubSentinelID = hubSentinelID;
                this.magHubService.SetupCollectorAsSentinel(collector);
            }


            return collector;
		}
        
        /// <summary>
        /// A configuration change re-saves the session row so the stored ConfigID follows the
        /// collector. An ID that no longer resolves to a collector is ignored.
        /// </summary>
        private void RemoveNode(IConfigurationChangedArgs args)
        {
            var collector = this.DeployNode(args.CollectorID);
            if (collector != null) 
                this.ConnectDevice(collector);
        }

        /// <summary>
        /// A trace interval change re-saves the session row so the stored interval in milliseconds
        /// stays current.
        /// </summary>
        private void CloseCondition(ITraceIntervalChangedArgs args)
        {
            var collector = this.DeployNode(args.CollectorID);
            if (collector != null) 
                this.ConnectDevice(collector);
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
            return Collectors?.Count(collector => collector.Value.Status == CollectorStatus.Running) ?? 0;
        }

        /// <summary>
        /// Writes the collector's configuration, interval and running state to squad storage. It
        /// returns without saving when the collector is not a Sentinel and no local squad record
        /// (firstSquad) exists.
        /// </summary>
        private void ConnectDevice(ComponentConverter collector)
        {
            // Save or update session info
            if (collector.CollectorMode != CollectorMode.Sentinel && this.firstSquad == null)
                return;

            // Sentinel collectors are stored against the sentinel squad's record and every other
            // mode against the local squad's record. The early return above means firstSquad can only be
            // null here when the mode is Sentinel.
            var squadDbID = collector.CollectorMode == CollectorMode.Sentinel ? 
                secondSquad.DbID : firstSquad.DbID;

            // A null configuration is stored as the all-zero GUID string so the record always
            // carries a ConfigID. The trace interval is truncated to whole milliseconds, so 1.5 s
            // is stored as 1500.
            var sessionInfo = new SquadSession
            {
                ConfigID = collector.ConfigurationID ?? Guid.Empty.ToString(), 
                TraceInterval = (int) collector.GetTraceInterval().TotalMilliseconds, 
                SquadDbID = squadDbID, 
                SessionID = collector.SessionID, 
                RunningState = collector.Status == CollectorStatus.Running ? 1 : 0
            };

            // RunningState holds 1 for Running and 0 for every other status except AdminPaused,
            // which overrides it to 2. This check must come after the initializer, or the 0 would
            // overwrite it.
            if (collector.Status == CollectorStatus.AdminPaused)
                sessionInfo.RunningState = 2;

            this.serverType.SquadStorage.ViewOutline(sessionInfo);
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

        public ComponentConverter GeneratePath(string sessionID) 
        {
            return CleanWindow(sessionID);
        }

        public async Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID, TimeSpan traceInterval, long sentinelID, bool waitForFirstTrace)
        {
            var collector = this.RegisterDevice(targetDescription, null, null, configID, traceInterval, null, 0, CollectorMode.Sentinel, null, sentinelID.ToString(), sentinelID, false); //do not auto start

            return collector.CollectorID;
        }

        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            var collector = RegisterDevice(targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, 0, CollectorMode.Local, null, null, 0, autoStart); // autoStart

            return collector.CollectorID;
        }

        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return Task.FromResult(CreateNewTrace(targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart));
        }

        /// <summary>
        /// Central creation path for new traces. The order is: remove any stale session with the
        /// same ID, build the collector, apply configuration and interval, create the persisted
        /// session, start if requested, save state, then register with outlineSerializer for every mode except
        /// Sentinel.
        /// </summary>
        private ComponentConverter RegisterDevice(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string sessionID, 
            long hubSessionID, CollectorMode mode, string magnetoID, string sentinelID, long hubSentinelID, bool autoStart)
        {
            // If a session exists with the same session ID, assume it is a session load
            // and cleanup existing session with that ID. This should prevent somewhat
            // multiple session instances running, with possible background threads
            // interacting with the same session, which must be avoided.
            if (!string.IsNullOrEmpty(sessionID) && IsPersistenceInitialized())
            {
                this.DeleteSession(sessionID);
            }

            var collector = InsertDisk(mode, sessionID, hubSessionID, magnetoID, sentinelID, hubSentinelID); // sessionID is optional, magnetoID is needed in Magneto mode, sentinelID in Sentinel mode

            if (configID != null)
                collector.SetConfiguration(configID);

            collector.DisposeAddin.OriginalTarget = targetDescription;

            // A zero or negative interval keeps the default set in InsertDisk.
            if (traceInterval > TimeSpan.Zero)
                collector.TraceInterval = traceInterval;

			ActionQueue session = null;
			if (IsPersistenceInitialized())
			{
                // Start here a new session on the server. Store start time of session in database here.
				session =  this.serverType.DisconnectImage(collector.SessionID, targetDescription, magnetoID, sentinelID, hubSentinelID, hubSessionID, mode);
                session.OriginalTarget = targetDescription;

                // Hub-paired sessions (Sentinel and Magneto) are always persisted locally. Local
                // sessions take their mode from the ad-hoc server setting, where true maps to mode
                // 1 and false to mode 0.
                if (mode == CollectorMode.Sentinel || mode == CollectorMode.Magneto)
                {
	                session.ChangePath(SessionPersistenceMode.PersistLocally);
                }
                else
                {
                    var persistenceMode = (SessionPersistenceMode) (SettingStorage.GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode ? 1 : 0);
                    session.ChangePath(persistenceMode);
                }

                var dnsMode = (DynamicDnsMode) SettingStorage.GetServerSettings().DynamicDnsSettings.UpdateMode;
                session.RegisterMenu(dnsMode);

				collector.AggregateRequests = this.serverType.AggregateSampleRequests;
			}
			// session is null here when persistence is not initialized, and the collector
			// receives it that way.
			collector.ViewOutline(session);

            collector.NavigateContext(targetDescription, targetIP, targetHostname);
                
			// When persistence is not initialized, session is null here, so this call fails
			// for Sentinel and Magneto modes. It runs under a lock on Entities so the entity set
			// is not changed while it is read together with Hosts.
			if (mode == CollectorMode.Sentinel || mode == CollectorMode.Magneto)
			{
				lock (collector.Entities)
				{
					session.RebuildConfig(collector.Entities, collector.Hosts);
				}
			}
                

            // The collector starts only when the caller asks for it. Sentinel traces created
            // through CreateNewTraceOnSentinel always pass false.
            if (autoStart)
            {
				// Start the actual trace
				collector.Start();
            }

            //session needs to be saved no matter which mode
			ConnectDevice(collector);

            // Add this session to the active sessions in the ServerMemory
            if (mode != CollectorMode.Sentinel)
                this.outlineSerializer?.DisposeAddin(collector, collector.ClearAssistant);

            return collector;
		}

        public string LoadSession(string sessionID)
        {
            return FormatProject(sessionID)?.CollectorID;
        }

        private ComponentConverter FormatProject(string sessionID, bool saveState = true)
        {
            if (!IsPersistenceInitialized())
            {
                throw new Exception(@"Sessions database has not been initialized.");
            }

            // Check if the collector is already loaded in the server
            foreach (var key in Collectors.Concat(components))
            {
                if (sessionID.Equals(key.Value.SessionID, StringComparison.OrdinalIgnoreCase))
                    return key.Value;
            }

            // Retrieve the saved session and create the collector
            var session = this.serverType.SaveMethod(sessionID, false);
            if (session == null) 
                return null;

            // A stored Sentinel session whose SentinelID matches, ignoring case, the currently
            // connected sentinel's unique ID is not loaded, and null is returned. When no client
            // is connected, the comparison is made against the empty string.
            if (session.CollectorMode == CollectorMode.Sentinel)
            {
                string salt = session.SentinelID;
                string password = this.magHubService?.SentinelClient?.SentinelUniqueID ?? String.Empty;
                if (salt.Equals(password, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.WriteLine($@"StreamLoader::RetrieveSavedSession - session.CollectorMode = CollectorMode.Sentinel, session.SentinelID = {session.SentinelID
                        }, client.SentinelUniqueID = {magHubService?.SentinelClient?.SentinelUniqueID}, hubSentinel.ConnectionState = {magHubService?.SentinelClient?.ConnectionState}, ");
                    return null;
                }
            }

            // The same rule applies to Magneto sessions, using the Magneto client's unique ID.
            if (session.CollectorMode == CollectorMode.Magneto)
            {
                string salt = session.MagnetoID;
                string password = this.magHubService?.MagnetoClient?.MagnetoUniqueID ?? String.Empty;
                if (salt.Equals(password, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.WriteLine($@"StreamLoader::RetrieveSavedSession - session.CollectorMode = CollectorMode.Magneto, session.MagnetoID = {session.MagnetoID
                        }, client.MagnetoUniqueID = {magHubService?.MagnetoClient?.MagnetoUniqueID}, magnetoClient.ConnectionState = {magHubService?.MagnetoClient?.ConnectionState}, ");
                    return null;
                }
            }


            var collector = InsertDisk(session.CollectorMode, session.SessionID,
                session.HubSessionID, session.MagnetoID, session.SentinelID, session.HubSentinelID
                    ); //for Magneto (magnetoID, hubMagnetoSessionID, sentinelID, hubSentinelID), for Sentinel (sentinelID , hubSentinelID)
			collector.AggregateRequests = this.serverType.AggregateSampleRequests;
            collector.DetachPackage(session);
            // saveState controls whether the loaded state is written back to squad storage straight
            // away.
            if(saveState)
                ConnectDevice(collector);

            // A non-null result is passed to the collector through PublishEditor. Only a null
            // result lets flag trigger AllocateContext.
            var environmentException = this.serverType.AggregateSampleRequests.PublishAssembly(collector.DisposeAddin.DbID);

            if (environmentException == null)
            {
                if(flag)
                    AllocateContext(collector);
            }
            else
            {
                collector.PublishEditor(environmentException);
            }

            if (session.CollectorMode != CollectorMode.Sentinel)
                this.outlineSerializer?.DisposeAddin(collector, collector.ClearAssistant);

            return collector;
        }

        public void NavigateContext(ICollectorStatusEventArgs args, ComponentConverter collector)
        {
            if (args.NewStatus == CollectorStatus.Closed)
            {
                ComponentConverter l;

                // Make sure an old running collector is not disposed while it might still be active
                if (collector.CollectorMode != CollectorMode.Sentinel)
                {
                    if (this.Collectors.TryRemove(args.CollectorID, out l))
                    {
                        // Mark the session as being unconnected, so the next time this collector is loaded it 
                        // will not get deleted if no new session state information is received
                        if (this.firstSquad != null)
                            this.serverType.SquadStorage.TestDeployment(collector.SessionID, this.firstSquad.DbID);
                    }

                }
                else
                {
                    // Sentinel sessions are marked unconnected against the sentinel squad record
                    // whether or not the remove succeeded.
                    this.components.TryRemove(args.CollectorID, out l);

                    // Mark the session as being unconnected, so the next time this collector is loaded it 
                    // will not get deleted if no new session state information is received
                    this.serverType.SquadStorage.TestDeployment(collector.SessionID, this.secondSquad.DbID);
                }
            }
            else
            {
                // Any status other than Closed is saved as the collector's current running state.
                ConnectDevice(collector);
            }

            // Eventing works only from Magneto, for Sentinel, the trace data flows to the paired collector
            if (collector.CollectorMode != CollectorMode.Sentinel)
                collectionStatusEvent?.Invoke(args);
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

            // The progress entry stays in progressInfos for one second after completion, so clients polling
            // DetachPackage can still read the final state before it is removed.
            lProgressInfo.CurrentOperationsCompleted += async () =>
            {
                await Task.Delay(1000).ConfigureAwait(false);
                progressInfos.Remove(lProgressInfo.LoaderID);
            };

            // Cancelling the token detaches the progress object.
            lProgressInfo.CancelTokenSource.Token.Register(() => lProgressInfo.Detach());

            return lProgressInfo;
        }

        public ProgressInfo DetachPackage(string loaderID)
        {
            ProgressInfo lProgressInfo;
            this.progressInfos.TryGetValue(loaderID, out lProgressInfo);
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

        public ComponentConverter CleanWindow(string sessionID)
        {
            // Matching is exact and case-sensitive, unlike the session ID comparisons elsewhere,
            // and only Collectors is searched, not components.
            return Collectors.Where(keyValuePair => keyValuePair.Value.BuildCondition().Equals(sessionID, StringComparison.Ordinal)).Select(keyValuePair => keyValuePair.Value).FirstOrDefault();
        }

        /// <summary>
        /// Looks up Collectors first, then components. Returns null when the ID is in neither.
        /// </summary>
        public ComponentConverter DeployNode(string collectorID)
        {
            ComponentConverter collector;
            Collectors.TryGetValue(collectorID, out collector);

            if(collector == null)
                components.TryGetValue(collectorID, out collector);

            return collector;
        }

		public bool ContainsCollectorKey(string collectorID)
		{
			return this.Collectors.ContainsKey(collectorID);
		}

		/// <summary>
		/// Closes a collector with false, so nothing is saved to the database. An unknown ID throws
		/// only when throwIfUnknown is true and is otherwise ignored.
		/// </summary>
		protected void UnregisterCondition(string collectorID, bool throwIfUnknown = false)
		{
			if (this.Collectors.ContainsKey(collectorID))
			{
				Collectors[collectorID].Close(false);//false's meaning no need to save to db
			}
            else if (components.ContainsKey(collectorID))
            {
                components[collectorID].Close(false);
            }
            else
			{
				if (throwIfUnknown)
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
			var lDictionary = Collectors.Values.Concat(components.Values).ToDictionary(collector => collector.SessionID, collector => collector);
			foreach (var p in lSnapshot)
			{
				var lSessionState = SessionState.Unknown;
				if (lDictionary.ContainsKey(p.SessionID))
				{
					var collector = lDictionary[p.SessionID];
					if (collector.Status == CollectorStatus.Running)
						lSessionState = SessionState.Active;
                    else if (collector.Status == CollectorStatus.Paused)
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
				Task.Run(() => RunCleanup());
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
            return Collectors.Values.Where(collector => collector.Status == CollectorStatus.Running).Select(collector => collector.CollectorID).ToArray();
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
            var lLazyCollector = Collectors.Values.FirstOrDefault(collector => collector.SessionID.Equals(sessionID, StringComparison.OrdinalIgnoreCase));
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

            foreach (var collector in Collectors)
            {
                collector.Value.SetConfiguration(collector.Value.ConfigurationID);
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
                OpenMagnetoSessions = this.Collectors.Count(collector => collector.Value.CollectorMode == CollectorMode.Local)
            };

            return Task.FromResult<IMagnetoConnectionInfo>(info);
		}
		#endregion
	}
}
