/*
 * Runs repeated route traces toward one target host. BuildCondition starts a trace: it picks a hop
 * count, registers a PartitionResolver keyed by the trace time in channelCloseCommandController,
 * queues one PacketInformation per hop on autoTracer, and schedules the next run through a
 * ToolbarSet whose Callback is BuildCondition. ChangeDomain handles each reply. It finds the entry
 * by TraceDateTime, stores the result, resolves the host at that hop and shares usable replies
 * with the other pending entries; once the entry reports PublishAssembly, it either probes further
 * hops or completes the trace and removes the entry. Trace state is guarded by locking
 * CurrentSession, and routeHistory is guarded by its own lock. Per-hop results leave through
 * DeviceStream in SaveMethod, and exceptions from both entry points go to the QuoteDirectory
 * event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;


namespace CoreLib
{
    public class ControlSerializer
    {
        /// <summary>
        /// Pending trace entries keyed by trace time. BuildCondition adds one per trace, and
        /// ChangeDomain finds them by a reply's TraceDateTime and removes them on completion or on
        /// an ignore reply. The key is the trace's identity: if two traces share a timestamp,
        /// TryAdd keeps only the first entry.
        /// </summary>
        readonly ConcurrentDictionary<DateTime, PartitionResolver> channelCloseCommandController
            = new ConcurrentDictionary<DateTime, PartitionResolver>();


        /// <summary>
        /// Invoked with the new trace's time and interval each time BuildCondition creates a trace;
        /// when null, it is skipped.
        /// </summary>
        public Icon ViewTaskbar;
        /// <summary>
        /// Receives one TreeNodeType for each hop that SaveMethod reports; when null, SaveMethod
        /// returns without doing anything.
        /// </summary>
        public DeviceStream DeviceStream;
        /// <summary>
        /// Raised with any exception caught in BuildCondition or ChangeDomain, so failures in those
        /// methods reach the listener instead of propagating to the caller.
        /// </summary>
        public event Action<Exception> QuoteDirectory;
        /// <summary>
        /// Raised with the trace after ChangeDomain has marked it complete and moved its route to
        /// the end of routeHistory.
        /// </summary>
        public event EventHandler<PackageService> AllocateDirectory;
        /// <summary>
        /// Raised after AllocateDirectory with the completed trace and a flag that is true when its
        /// route did not match an older one.
        /// </summary>
        public event StoreScope PublishAssembly;

        /// <summary>
        /// Reference time for the quorum in ChangeDomain. A trace at least 15 seconds after it may
        /// be compared with earlier traces, and a passed quorum moves this value to that trace's
        /// time.
        /// </summary>
        DateTime currentTime = DateTime.UtcNow;
        /// <summary>
        /// Starts true so that the serializer's first trace is created as new even when neither the
        /// start flag nor the forced flag is set; only CreateTrace reads and clears it.
        /// </summary>
        bool firstContinuousTraceIteration = true;

        /// <summary>
        /// Only stores its collaborators and the three settings callbacks; no trace starts until
        /// BuildCondition is called. The currentRoutes list is kept as routeHistory, so FindConfig
        /// reorders and trims that same list.
        /// </summary>
        public ControlSerializer(MenuItemService currentSession,
            Hosts targetHost,
            List<SolutionConverter> currentRoutes,
            AspectLoader autoTracer, string collectorID,
            BuilderToken ownHandle,
            Func<TimeSpan> previousTraceInterval,
            Func<CollectorStatus> currentCollectorStatus,
            Func<CollectorSettings> currentCollectorSettings,
            CancellationToken cancellationToken
            )
        {
            this.ownHandle = ownHandle;
            this.currentCollectorStatus = currentCollectorStatus;
            CurrentTraceInterval = previousTraceInterval;
            routeHistory = currentRoutes;
            CurrentSession = currentSession;
            this.autoTracer = autoTracer;
            this.collectorID = collectorID;
            this.currentCollectorSettings = currentCollectorSettings;
            this.targetHost = targetHost;
        }


        /// <summary>
        /// Only sets the disposing flag. After that, BuildCondition stops scheduling follow-up
        /// runs, while ChangeDomain still processes replies for entries that are pending.
        /// </summary>
        public void DisposeAddin()
        {
            disposing = true;
        }

        /// <summary>
        /// Builds the PackageService for a trace with the given starting route. It is created as
        /// new when this is the first trace or forceNewTrace is set. Times that are not UTC are
        /// rejected, because trace times become dictionary keys and are compared with other UTC
        /// trace times.
        /// </summary>
        private PackageService CreateTrace(SolutionConverter referenceRoute, DateTime currentTime, TimeSpan timeSinceTrace, bool forceNewTrace = false)
        {
            if (currentTime.Kind != DateTimeKind.Utc) throw new Exception(string.Format("currentTime (kind: {0}) must be UTC", currentTime.Kind));

            PackageService trace = new PackageService(firstContinuousTraceIteration || forceNewTrace, currentTime, timeSinceTrace, referenceRoute);
            firstContinuousTraceIteration = false;
            return trace;
        }

        /// <summary>
        /// Starts one trace run and schedules the next. It picks how many hops to probe, creates
        /// the trace and its PartitionResolver entry, queues one probe per hop on autoTracer and,
        /// unless paused or disposing, hands autoTracer a ToolbarSet that calls this method again.
        /// timeSinceLastTrace becomes the inter-hop delay when the settings give none, and
        /// isStartTrace makes the trace new.
        /// </summary>
        public void BuildCondition(TimeSpan timeSinceLastTrace, bool isStartTrace, DateTime traceTime)
        {
            try
            {
                // without try..catch errors might be hidden from user!

                //
                // figure out the trace settings to use
                //
                CollectorSettings settings = currentCollectorSettings();
                bool forceNewTrace = false;
                // traceTime is the entry's forced-pause threshold: a trace that runs more than 10
                // seconds past it (the schedule stalled) is created as a new trace instead of
                // continuing the reference route.
                if ((DateTime.UtcNow - traceTime) > TimeSpan.FromSeconds(10))
                {
                    forceNewTrace = true;
                }

                //
                // Common Variables
                //
                PacketInformation[] pinfos;
                // A single timestamp becomes the trace's time, which is also its key in
                // channelCloseCommandController and the time stamped on every probe of this run.
                DateTime now = DateTime.UtcNow;

                PackageService trace;
                SolutionConverter createdRoute;
                SolutionConverter referenceRoute = null;
                int hopCount = 0;
                bool hopCountFixed = false;
                // The hop count comes from the pending entries and the session's sample sets,
                // which ChangeDomain changes under this same lock.
                lock (CurrentSession)
                {
                    //
                    // Find out hop-count
                    //
                    foreach (KeyValuePair<DateTime, PartitionResolver> kp in channelCloseCommandController)
                    {
                        // An entry still doing route discovery (ViewOutline) decides the count:
                        // probe one hop past its TargetPositioningHop. Only the first such entry
                        // the enumeration yields is used.
                        if (kp.Value.ViewOutline)
                        {
                            hopCount = kp.Value.TargetPositioningHop + 1;
                            break;
                        }
                    }
                    // With no discovering entry, the newest complete route in the session decides
                    // the count and also becomes the reference route. For example, a complete
                    // route whose LastHopNumber is 7 gives hopCount 8.
                    if (hopCount == 0)
                    {
                        for (int i = (int)CurrentSession.SampleSets.Count - 1; i >= 0; --i)
                        {
                            if (hopCount == 0)
                            {
                                if (CurrentSession.SampleSets.RemoveNode[i].QuoteDirectory.IsComplete)
                                {
                                    referenceRoute = CurrentSession.SampleSets.RemoveNode[i].QuoteDirectory;
                                    hopCount = referenceRoute.Hosts.LastHopNumber + 1;
                                    break;
                                }
                            }
                        }
                        // With neither a discovering entry nor a complete route, the maximum is
                        // probed: PartitionResolver.currentFilter + 1 hops.
                        if (hopCount == 0)
                        {
                            hopCount = PartitionResolver.currentFilter + 1;
                        }
                    }
                    // Caps the count at currentFilter + 1, and hopCountFixed records whether the
                    // cap was hit. Example: with currentFilter 30, a route ending at hop 40 gives
                    // 31 and true, and one ending at hop 12 gives 13 and false.
                    hopCount = Math.Min(hopCount, PartitionResolver.currentFilter + 1);
                    hopCountFixed = hopCount == PartitionResolver.currentFilter + 1;

                    // Without a complete route, the newest sample set's route serves as the
                    // reference, complete or not; an empty session leaves it null.
                    if (referenceRoute == null)
                    {
                        if (CurrentSession.SampleSets.Count > 0)
                        {
                            referenceRoute = CurrentSession.SampleSets.RemoveNode[(int)(CurrentSession.SampleSets.Count - 1)].QuoteDirectory;
                        }
                    }

                    // The new trace's route starts as SolutionConverter.Create of the reference
                    // route, or as an empty route when there is no reference.
                    if (referenceRoute != null)
                    {
                        createdRoute = SolutionConverter.Create(referenceRoute);
                    }
                    else
                    {
                        createdRoute = new SolutionConverter();
                    }

                    // create packages to send...
                    pinfos = new PacketInformation[hopCount];

                    // The trace counts as new when it is the first of this serializer, the start of
                    // a run, or forced by the 10 second rule; CreateTrace clears the first-iteration
                    // flag afterwards.
                    trace = CreateTrace(createdRoute, now, CurrentTraceInterval(), isStartTrace || forceNewTrace);
                }


                {
                    // ViewTaskbar runs after the lock is released, so its handler does not run
                    // while CurrentSession is held.
                    AssistantAttribute ea = new AssistantAttribute();
                    ea.TraceDatime = trace.TraceDatime;
                    ea.TraceInterval = trace.TraceInterval;
                    ViewTaskbar?.Invoke(ea);
                }

                // register the PT in lookup dictionary..
                channelCloseCommandController.TryAdd(trace.TraceDatime, new PartitionResolver(trace, referenceRoute, (ushort)hopCount, hopCountFixed));

                // the delay between individual PINGs (before receiving response or timeout is needed)
                TimeSpan usedInterHopDelay;
                // A zero InterHopDelay in the settings falls back to timeSinceLastTrace, so the
                // probes of one run are spaced by the time since the previous run.
                if (settings.InterHopDelay == TimeSpan.Zero)
                {
                    usedInterHopDelay = timeSinceLastTrace;
                }
                else
                {
                    usedInterHopDelay = settings.InterHopDelay;
                }

                // Bundle Info.
                for (ushort hop = 0; hop < hopCount; hop++)
                {
                    // Each probe carries the collector ID, the trace time that keys the entry, the
                    // target address and its hop index; every other field comes from the settings
                    // snapshot taken at the start of this run.
                    PacketInformation pinfo = new PacketInformation(
                        this.collectorID,
                        trace.TraceDatime,
                        targetHost.TargetHost.IPAddress,
                        settings.PingTypeID,
                        hop,
                        settings.PacketSize,
                        settings.Timeout,
                        usedInterHopDelay,
                        settings.TosDSCPHeaderByte,
                        settings.GetCargoValue(),
                        settings.AllowPacketFragmentation, settings.NetworkInterface)
                    {
                        GeneratorSettings = settings.PacketGenSettings
                    };
                    pinfos[hop] = pinfo;
                }


                TimeSpan traceTIME = CurrentTraceInterval();

                // add target probe to list
                pinfos[0].MakeTargetProbe();

                // call background worker to process the ping
                autoTracer.ClearAssistant(pinfos);

                // The next run is scheduled only while the collector is not paused and the
                // serializer is not disposing. The record gets this run's hop count, and its When
                // is pushed one trace interval later in ticks.
                if (currentCollectorStatus() != CollectorStatus.Paused && !disposing)
                {
                    // start now is false, because the call comes from the Start...() method.
                    ToolbarSet tcd = TestDeployment(false);
                    tcd.MostRecentHopCount = hopCount;
                    tcd.When += CurrentTraceInterval().Ticks;
                    autoTracer.DisposeAddin(tcd);
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the run, including a non-UTC time from CreateTrace,
                // ends up here. When that happens before scheduling, no follow-up run is queued.
                QuoteDirectory?.Invoke(ex);
            }
        }

        /// <summary>
        /// Builds the scheduling record for autoTracer: its Callback is BuildCondition and
        /// IsStartTrace is startNow. MostRecentHopCount starts at currentFilter, and BuildCondition
        /// overwrites it with the actual count. The paused threshold is computed from the current
        /// time and three trace intervals; a 2 second interval gives 6000 ms.
        /// </summary>
        public ToolbarSet TestDeployment(bool startNow)
        {
            ToolbarSet tcd = new ToolbarSet();
            tcd.IsStartTrace = startNow;
            tcd.Callback = BuildCondition;
            tcd.CollectorID = collectorID;
            tcd.TraceInterval = CurrentTraceInterval();
            tcd.MostRecentHopCount = PartitionResolver.currentFilter;

            tcd.When = DockingPaneAttribute.QuoteDirectory();
            tcd.ForcePausedTreshold = FunctionScope.QuoteDirectory(DateTime.UtcNow, TimeSpan.FromMilliseconds(CurrentTraceInterval().TotalMilliseconds * 3));
            return tcd;
        }

        /// <summary>
        /// One hop of a pending entry whose result must be reported again through SaveMethod once
        /// ChangeDomain has released its lock.
        /// </summary>
        class PageSettings { public ushort Hop; public PartitionResolver DestructiveTraceInfo; }
        /// <summary>
        /// Known routes, with the most recently used at the end. FindConfig caps the list at 100
        /// entries, and the list itself is the lock object.
        /// </summary>
        readonly List<SolutionConverter> routeHistory;
        /// <summary>
        /// Called every time the interval is needed, so a changed interval applies to the next
        /// trace and the next schedule.
        /// </summary>
        readonly Func<TimeSpan> CurrentTraceInterval;
        /// <summary>
        /// Host IDs last attached to a reported hop by SaveMethod, with the trace time they came
        /// from; BatchBuildRegistry compares new IDs against them.
        /// </summary>
        private int[] referenceHostIDs;
        private DateTime referenceHostIDsTime;
        private DateTime previousReceiveTime;
        private BuilderToken ownHandle;
        private readonly Func<CollectorStatus> currentCollectorStatus;
        private bool disposing;
        private Func<CollectorSettings> currentCollectorSettings;
        /// <summary>
        /// Also the lock object for all trace state in BuildCondition and ChangeDomain.
        /// </summary>
        private MenuItemService CurrentSession;
        private AspectLoader autoTracer;
        private string collectorID;
        /// <summary>
        /// Supplies the target host, the EmptyHost placeholder used for silent hops, and
        /// GetOrAddHost for new reply addresses.
        /// </summary>
        private Hosts targetHost;

        /// <summary>
        /// Re-checks hops 1 to targetHop - 1 that lie within Results. A hop qualifies when its
        /// result holds a latency that PackageInvoker.PublishAssembly accepts, and its stored
        /// latency is either missing or accepted by PackageInvoker.BuildCondition. A qualifying hop
        /// gets EmptyHost if it has no host, its stored latency is replaced by the result's, and it
        /// is queued for SaveMethod. Slot 0 is skipped because ChangeDomain stores the target probe
        /// there. The list is created on first use, so callers pass null.
        /// </summary>
        void RebuildConfig(PartitionResolver current, ushort targetHop, ref List<PageSettings> destructiveTracesToRedo)
        {
            for (ushort hop = 1;
                    hop < targetHop &&
                    hop < current.Results.Length;
                    ++hop)
            {
                if (current.Results[hop] != null &&
                    PackageInvoker.PublishAssembly(current.Results[hop].cft) &&
                    (!current.TestDeployment.ContainsKey(hop) ||
                        PackageInvoker.BuildCondition(current.TestDeployment[hop])))
                {
                    // look for hops where host not set but response received now, and where host was! not set in previous steps
                    if (!current.RebuildConfig.Hosts.HasHostAtHop(hop))
                    {
                        current.RebuildConfig.Hosts.Set(hop, targetHost.EmptyHost);
                        current.RegisterForm();
                    }

                    current.TestDeployment[hop] = current.Results[hop].cft;

                    if (destructiveTracesToRedo == null)
                        destructiveTracesToRedo = new List<PageSettings>();
                    destructiveTracesToRedo.Add(new PageSettings { Hop = hop, DestructiveTraceInfo = current });
                }
            }
        }

        /// <summary>
        /// Handles one probe reply. Under the CurrentSession lock it finds the pending entry by
        /// trace time, records the result, updates the host at that hop, shares the reply with the
        /// other pending entries and, when the entry reports PublishAssembly, either probes more
        /// hops or completes the trace. Events, re-reports and the final SaveMethod run after the
        /// lock is released. currentHop and hopDataComplete decide which hop, if any, is reported
        /// at the end.
        /// </summary>
        public void ChangeDomain(PacketInformation response)
        {
            bool? dbgVriable = null;
            try
            {
                // The entry being handled is kept in this holder's field, which the quorum lambda
                // further down reads.
                var tracordAA = new TextFileInfo();
                List<PageSettings> destructiveTracesToRedo = null;
                ushort currentHop = response.Hop;
                bool hopDataComplete = true;
                PackageService savedTrace = null;
                tracordAA.current = null;
                // Every entry and session update in this method happens under this lock, which
                // BuildCondition also takes.
                lock (CurrentSession)
                {
                    if (!channelCloseCommandController.TryGetValue(response.TraceDateTime, out tracordAA.current))
                    {
                        // its not an error if we do not have it in our transmittedProbes... because we havent saved probes where host was timeout or not participating..
                        return;
                    }

                    // An ignore reply discards the whole entry, so any later reply for this trace
                    // stops at the lookup above.
                    if (response.IsIgnore)
                    {
                        channelCloseCommandController.TryRemove(tracordAA.current.Trace.TraceDatime, out tracordAA.current);
                        return;
                    }

                    // The trace joins the session's sample sets on its first reply, not when it is
                    // created; AddedToEntities prevents a second insert.
                    if (!tracordAA.current.AddedToEntities)
                    {
                        bool wasAdded = CurrentSession.SampleSets.ChangePath(tracordAA.current.Trace);
                        Debug.Assert(wasAdded);

                        tracordAA.current.AddedToEntities = true;
                    }

                    // The refusal flag is only ever set, never cleared. Once set, it later stops
                    // the trace from being treated as a route that seems already known.
                    tracordAA.current.PacketsWereRefused |= response.IsNotParticipating;

                    // save response into probe
                    if (response.IsTargetProbe)
                    {
                        // The target probe always goes to slot 0, whatever its hop. Other replies
                        // go to their own hop slot only when the entry asked for that many hops;
                        // anything else is dropped.
                        tracordAA.current.Results[0] = new PartitionResolver.DiskStream { currentFilter = response.ReplyAddress, cft = response.Latency };
                    }
                    else if (tracordAA.current.Results.Length > response.Hop)
                    {
                        tracordAA.current.Results[response.Hop] = new PartitionResolver.DiskStream { currentFilter = response.ReplyAddress, cft = response.Latency };
                    }
                    else
                    {
                        // this host was not requested... reject response!
                        return;
                    }

                    // The target-probe latency counts only when the reply came from the target IP;
                    // otherwise PackageInvoker.aqn is stored. During route discovery, that value
                    // also becomes the expected target hop's latency, and that hop is reported;
                    // outside discovery, nothing is reported for this reply.
                    if (response.IsTargetProbe)
                    {
                        if (response.IsTargetIP)
                        {
                            tracordAA.current.TargetProbeResult = response.Latency;
                        }
                        else
                        {
                            tracordAA.current.TargetProbeResult = PackageInvoker.aqn;
                        }

                        // if we are still performing route discovery set latency for last hop...
                        if (tracordAA.current.ViewOutline)
                        {
                            tracordAA.current.TestDeployment[tracordAA.current.TargetPositioningHop] = tracordAA.current.TargetProbeResult;
                            currentHop = tracordAA.current.TargetPositioningHop;
                        }
                        else
                        {
                            hopDataComplete = false;
                        }
                    }
                    else if (response.IsTimeoutOrNotParticipating)
                    {
                        // A timeout at or below the QuoteDirectory hop is recorded: EmptyHost is
                        // set when no host is known, and the latency is stored. A timeout beyond
                        // that hop is ignored and not reported.
                        if (response.Hop <= tracordAA.current.QuoteDirectory)
                        {
                            if (!tracordAA.current.RebuildConfig.Hosts.HasHostAtHop(response.Hop))
                            {
                                tracordAA.current.RebuildConfig.Hosts.Set(response.Hop, targetHost.EmptyHost);
                                tracordAA.current.RegisterForm();
                            }
                            tracordAA.current.TestDeployment[response.Hop] = response.Latency;
                        }
                        else
                        {
                            // T.T.L. Expired/Timeout. dont care about anything behind destinationHop
                            hopDataComplete = false;
                        }
                    }
                    else
                    {
                        // if we receive a response for a hop being larger than destinationHop it was already !recognized as unknown host!, even if IP is target IP...
                        // => need to continue tracing further!!
                        if (response.Hop == tracordAA.current.QuoteDirectory)
                        {
                            // A reply exactly at the QuoteDirectory hop first re-checks the lower
                            // hops through RebuildConfig, which queues their results to be
                            // reported again.
                            RebuildConfig(tracordAA.current, tracordAA.current.QuoteDirectory, ref destructiveTracesToRedo);
                        }

                        // A reply from the target IP is accepted as the target's position only
                        // when no lower hop has already answered from the target address, and the
                        // hop is not past the current TargetPositioningHop. Example: the target
                        // answers at hop 9 while hop 7 already holds its address, so hop 9 is
                        // neither accepted nor reported.
                        if (response.IsTargetIP)
                        {
                            // check that there is no other RTT faster from any other host which might have been recognized later
                            for (ushort i = 1; i < tracordAA.current.Results.Length; i++)
                            {
                                if (tracordAA.current.Results[i] != null &&
                                    tracordAA.current.Results[i].currentFilter.Equals(response.TargetAddress))
                                {
                                    if (i < response.Hop)
                                    {
                                        hopDataComplete = false;
                                        break;
                                    }
                                }
                            }

                            if (hopDataComplete == false || response.Hop > tracordAA.current.TargetPositioningHop)
                            {
                                hopDataComplete = false;
                            }
                            else
                            {
                                // Accepting the target here makes this hop the route's end: the
                                // target host is placed at it, removed from every other hop, and
                                // the hosts beyond are cut off.
                                tracordAA.current.TargetPositioningHop = response.Hop;
                                tracordAA.current.Trace.TargetPositionerResponded = true;

                                // set the target with the hostname... 
                                tracordAA.current.RebuildConfig.Hosts[response.Hop] = targetHost.TargetHost;

                                tracordAA.current.RebuildConfig.Hosts.RemoveHostsNotAtHop(targetHost.TargetHost, response.Hop);

                                tracordAA.current.RebuildConfig.Hosts.ShortenToHop(response.Hop);

                                // if we are still performing route discovery abort and clean up remains...
                                if (tracordAA.current.DoingRouteDiscovery)
                                {
                                    // Route discovery ends through ClearAssistant, which passes
                                    // autoTracer the trace time and this target hop.
                                    ClearAssistant(tracordAA.current);
                                }
                                tracordAA.current.RegisterForm();

                                // When the entry's BuildCondition is false, this hop is not
                                // reported; otherwise the stored target-probe latency becomes its
                                // latency.
                                if (!tracordAA.current.BuildCondition)
                                {
                                    hopDataComplete = false;
                                }
                                else
                                {
                                    tracordAA.current.TestDeployment[response.Hop] = tracordAA.current.TargetProbeResult;
                                }
                            }
                        }
                        else
                        {
                            if (tracordAA.current.RebuildConfig.Hosts.HasHostAtHop(response.Hop))
                            {
                                // When the host already at this hop matches the reply address,
                                // only the latency is stored and the route lookup is skipped.
                                if (tracordAA.current.RebuildConfig.Hosts[response.Hop].PublishAssembly(response.ReplyAddress))
                                {
                                    tracordAA.current.TestDeployment[response.Hop] = response.Latency;
                                    goto SkipCreateNewRoute;
                                }
                            }

                            // look up a known route with the new host
                            RouteHosts tempHosts = tracordAA.current.RebuildConfig.Hosts.Copy();
                            // A copy of the hosts, with a temporary host (HostID 1) for the reply
                            // address at this hop, is matched against routeHistory. A match
                            // replaces the trace's route with a copy of the best known route.
                            tempHosts[response.Hop] = new SymbolEditor(string.Empty, response.ReplyAddress, ConnectionAttribute.currentFilter) { HostID = 1 };
                            SolutionConverter tempRoute = RegisterForm(tempHosts);
                            if (tempRoute != null)
                            {
                                tracordAA.current.Trace.QuoteDirectory = SolutionConverter.Create(tempRoute);
                                tracordAA.current.RegisterForm();
                            }

                            SymbolEditor existingHost;
                            // When a known route was found and the entry now has a host at this
                            // hop matching the reply, only the latency is stored.
                            if (tempRoute != null && tracordAA.current.RebuildConfig.Hosts.TryGetHost(response.Hop, out existingHost) && existingHost.PublishAssembly(response.ReplyAddress))
                            {
                                tracordAA.current.TestDeployment[response.Hop] = response.Latency;
                                goto SkipCreateNewRoute;
                            }

                            // create new
                            List<SymbolEditor> possibleHosts = tracordAA.current.FindConfig(response.ReplyAddress);
                            // Otherwise the host is looked up or added through targetHost using
                            // the entry's candidates for that address, placed at this hop and
                            // removed from any other hop of the entry.
                            SymbolEditor newHost = targetHost.GetOrAddHost(ownHandle, string.Empty, response.ReplyAddress, string.Empty, possibleHosts);
                            tracordAA.current.RebuildConfig.Hosts[response.Hop] = newHost;
                            tracordAA.current.RebuildConfig.Hosts.RemoveHostsNotAtHop(newHost, response.Hop);

                            tracordAA.current.TestDeployment[response.Hop] = response.Latency;
                            tracordAA.current.RegisterForm();
                        }
                    }

                // Both shortcuts jump here, so every reply that was stored, including timeouts and
                // target probes, is offered to the other pending entries.
                SkipCreateNewRoute:

                    // take the response over into the other running traces
                    DisconnectImage(tracordAA.current, response);

                    // Completion handling runs only when the entry reports PublishAssembly; until
                    // then, a reply only updates state.
                    if (tracordAA.current.PublishAssembly)
                    {
                        #region check if trace is completed and save if so

                        // When this ends up true and fewer than currentFilter hops were asked for,
                        // more hops are probed instead of completing the trace.
                        bool routeSeemsToBeAlreadyKnown = false;
                        if (!tracordAA.current.ViewOutline)
                        {
                            // Outside discovery, an entry without AllocateDirectory whose last
                            // host is not the target is flagged at once.
                            if (!tracordAA.current.AllocateDirectory)
                            {
                                if (tracordAA.current.RebuildConfig.Hosts.LastHost != targetHost.TargetHost)
                                {
                                    // didnt need the following hop eventhough found a known route
                                    routeSeemsToBeAlreadyKnown = true;
                                }
                            }
                            // When the entry is still unflagged and the target probe has no
                            // accepted latency, its hosts are compared with MatchingRoute.
                            // TextFileDesigner.QuoteDirectory decides when there is no
                            // MatchingRoute, and a null result counts as unmatched.
                            if (!routeSeemsToBeAlreadyKnown && !PackageInvoker.PublishAssembly(tracordAA.current.TargetProbeResult) && !tracordAA.current.ViewOutline)
                            {
                                // host probe didnt give response but maybe last routehost was already matching
                                bool? dbgCondition;
                                if (tracordAA.current.MatchingRoute == null)
                                {
                                    TextFileDesigner.QuoteDirectory(ref dbgVriable);
                                    dbgCondition = dbgVriable;
                                }
                                else
                                {
                                    dbgCondition = tracordAA.current.MatchingRoute.Hosts.HasSameHosts(tracordAA.current.RebuildConfig.Hosts);
                                }
                                dbgVriable = dbgCondition;

                                bool hostsUnmatched = !dbgVriable.GetValueOrDefault();

                                // An unmatched host list that still matches some route in
                                // routeHistory is treated as matched.
                                if (hostsUnmatched)
                                {
                                    // another route discovery might have been started in the mean while, (before PT started...)
                                    // and we should realize at some time (after this PT...) , that we already know it...
                                    if (RegisterForm(tracordAA.current.RebuildConfig.Hosts) != null)
                                    {
                                        hostsUnmatched = false;
                                    }
                                }

                                // When the hosts are still unmatched and the entry has no
                                // AllocateDirectory, it is flagged. In every other case a quorum
                                // decides, but only once the trace is at least 15 seconds after
                                // currentTime.
                                if (hostsUnmatched && !tracordAA.current.AllocateDirectory)
                                {
                                    routeSeemsToBeAlreadyKnown = true;
                                }
                                else
                                {
                                    // destinationHost expected but silent
                                    // still might be just targethost + routing/responding problems in between...
                                    // we perform quorum if needed
                                    TimeSpan since = tracordAA.current.Trace.TraceDatime - currentTime;
                                    // The quorum needs the four nearest earlier traces to all have
                                    // these same hosts and a silent target; with fewer than four,
                                    // it fails. Example: with currentTime at t and this trace at
                                    // t+20 s, a passed quorum flags the route and moves
                                    // currentTime to t+20 s, so a trace at t+30 s does not
                                    // qualify.
                                    if (since.TotalSeconds >= 15)
                                    {
                                        List<PackageService> previousTraces = LoadVector(
                                            tracordAA.current.Trace.TraceDatime,
                                            4);
                                        if (previousTraces.Count >= 4)
                                        {
                                            // have enough values..
                                            // make sure they are all recognized successfully
                                            if (previousTraces.All((old) =>
                                            {
                                                // the first trace has less hops!, so will never match (and this will always fail)
                                                if (old.QuoteDirectory.Hosts.HasSameHosts(tracordAA.current.RebuildConfig.Hosts) == false)
                                                {
                                                    return false;
                                                }

                                                // have to repeat that also target host is not responding...
                                                if (old.TargetPositionerResponded)
                                                {
                                                    return false;
                                                }

                                                return true;
                                            })
                                            )
                                            {
                                                // route seems to be >>known<<
                                                if (!tracordAA.current.AllocateDirectory)
                                                {
                                                    currentTime = tracordAA.current.Trace.TraceDatime;
                                                    routeSeemsToBeAlreadyKnown = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Any refused packet cancels the flag, so the trace goes through normal
                        // completion instead.
                        if (tracordAA.current.PacketsWereRefused)
                        {
                            routeSeemsToBeAlreadyKnown = false;
                        }

                        // The extra probes continue past the known route, so when the target host
                        // is the last host it is removed before more hops are probed.
                        if (routeSeemsToBeAlreadyKnown && tracordAA.current.Results.Length < PartitionResolver.currentFilter)
                        {
                            // build missing hops...
                            if (tracordAA.current.RebuildConfig.Hosts.LastHost == targetHost.TargetHost)
                            {
                                // remove the target Host (which is the last host...)
                                tracordAA.current.RebuildConfig.Hosts.Remove(tracordAA.current.RebuildConfig.Hosts.LastHopNumber);
                            }

                            // At most five new hops, starting at the current result length and
                            // never past currentFilter. Example: currentFilter 30 with 20 results
                            // gives Math.Min(5, 11) = 5 probes, for hops 20 to 24.
                            var hopCount = Math.Min(5, PartitionResolver.currentFilter - (int)tracordAA.current.Results.Length + 1);

                            var pinfosAA = new PacketInformation[hopCount];
                            CollectorSettings cs = currentCollectorSettings();
                            for (ushort hop = 0; hop < hopCount; hop++)
                            {
                                // These probes carry the reply's trace time, the key of this
                                // entry, and use InterHopDelay as it is, without the fallback that
                                // BuildCondition applies.
                                pinfosAA[hop] = new PacketInformation(collectorID, response.TraceDateTime,
                                    targetHost.TargetHost.IPAddress,
                                    cs.PingTypeID,
                                    (ushort)((int)tracordAA.current.Results.Length + hop),
                                    cs.PacketSize, cs.Timeout, cs.InterHopDelay, cs.TosDSCPHeaderByte, cs.GetCargoValue(), cs.AllowPacketFragmentation, cs.NetworkInterface)
                                { GeneratorSettings = cs.PacketGenSettings };
                            }

                            // The entry is given the number of added hops before autoTracer
                            // receives the probes.
                            tracordAA.current.ChangeDomain(hopCount);
                            autoTracer.ClearAssistant(pinfosAA);
                        }
                        else
                        {
                            // Outside discovery, the target is placed on the hop after the last
                            // host unless it is already the last host. That hop gets the
                            // target-probe latency and becomes the reported hop. Example: last
                            // host at hop 11 and not the target, so the target is set at hop 12.
                            if (!tracordAA.current.ViewOutline)
                            {
                                // only perform last target host probe, if needed... usually not!
                                tracordAA.current.Trace.TargetPositionerResponded = false;


                                ushort hop;
                                if (tracordAA.current.RebuildConfig.Hosts.LastHost == targetHost.TargetHost)
                                {
                                    hop = tracordAA.current.RebuildConfig.Hosts.LastHopNumber;
                                }
                                else
                                {
                                    hop = (ushort)(tracordAA.current.RebuildConfig.Hosts.LastHopNumber + 1);
                                    tracordAA.current.RebuildConfig.Hosts.Set(hop, targetHost.TargetHost);
                                    tracordAA.current.RegisterForm();
                                }

                                // and we already know the latency, as well as the destination hop
                                tracordAA.current.TestDeployment[hop] = tracordAA.current.TargetProbeResult;
                                tracordAA.current.TargetPositioningHop = hop;

                                currentHop = hop;
                                hopDataComplete = true;
                            }

                            // After the host order is normalized, hops below the target hop are
                            // re-checked and queued for re-reporting. Then any known route with
                            // more responsive hosts replaces the trace's route.
                            tracordAA.current.RebuildConfig.Hosts.FixDuplicateOrdering();
                            RebuildConfig(tracordAA.current, tracordAA.current.TargetPositioningHop, ref destructiveTracesToRedo);

                            SolutionConverter newRoute = RegisterForm(tracordAA.current.RebuildConfig.Hosts);
                            if (newRoute != null)
                            {
                                tracordAA.current.Trace.QuoteDirectory = SolutionConverter.Create(newRoute);
                                tracordAA.current.RegisterForm();
                            }

                            #endregion

                            #region save route as complete in calling session

                            bool routeMatchesAnOldRoute;
                            // The session's route store decides whether this route matches an old
                            // one. The route it returns becomes the trace's route, and
                            // CreatedNewRoute is true only without a match.
                            SolutionConverter referenceRoute = CurrentSession.Routes.RegisterForm(tracordAA.current.RebuildConfig, out routeMatchesAnOldRoute);
                            tracordAA.current.CreatedNewRoute = routeMatchesAnOldRoute == false;
                            tracordAA.current.Trace.QuoteDirectory = referenceRoute;

                            // After the trace is marked complete and its entry removed, later
                            // replies for this trace stop at the lookup near the top.
                            tracordAA.current.Trace.IsComplete = true;

                            channelCloseCommandController.TryRemove(response.TraceDateTime, out _);

                            savedTrace = tracordAA.current.Trace;
                            #endregion
                        }
                    }
                }

                #region redo destructive traces

                // The queued re-reports run after the lock is released, each as SaveMethod with
                // the entry's trace and the queued hop.
                destructiveTracesToRedo?.ForEach(ChangeAssembly);

                #endregion

                if (savedTrace != null)
                {
                    // The completed route moves to the end of routeHistory before any listener is
                    // notified.
                    FindConfig(savedTrace.QuoteDirectory);

                    AllocateDirectory?.Invoke(this, savedTrace);

                    PublishAssembly?.Invoke(savedTrace, tracordAA.current.CreatedNewRoute);
                }

                // The reply's hop, or the hop chosen during completion, is reported unless some
                // branch cleared hopDataComplete.
                if (hopDataComplete)
                {
                    SaveMethod(tracordAA.current.Trace, currentHop);
                }
            }
            catch (Exception ex)
            {
                QuoteDirectory?.Invoke(ex);
            }
        }

        /// <summary>
        /// Ends route discovery at the entry's TargetPositioningHop: autoTracer gets the collector
        /// ID, the trace time and that hop, and then the entry is updated with the same hop.
        /// </summary>
        private void ClearAssistant(PartitionResolver tracord)
        {
            ushort targetHop = tracord.TargetPositioningHop;

            this.autoTracer.AllocateDirectory(this.collectorID,
                tracord.Trace.TraceDatime,
                targetHop);

            tracord.ClearAssistant((ushort)(targetHop));
        }

        /// <summary>
        /// Returns the known route matching the given hosts that has the most responsive hosts, but
        /// only when it has strictly more than the given hosts; otherwise it returns null. Example:
        /// given hosts with 5 responsive and matches with 4 and 7, the match with 7 is returned; a
        /// match with exactly 5 alone gives null.
        /// </summary>
        private SolutionConverter RegisterForm(RouteHosts hosts)
        {
            lock (this.routeHistory)
            {
                SolutionConverter existingRoute = null;
                {
                    int responsiveHosts = hosts.ResponsiveHosts;
                    foreach (SolutionConverter knownRoute in routeHistory)
                    {
                        // see if we are already monitoring the route
                        if (knownRoute.Hosts.Matches(hosts))
                        {
                            // find route with highest responsive hosts
                            // because we might already have another route not timedout but only half traced...
                            int tempResponsiveHosts = knownRoute.Hosts.ResponsiveHosts;
                            if (tempResponsiveHosts > responsiveHosts)
                            {
                                existingRoute = knownRoute;
                                responsiveHosts = tempResponsiveHosts;
                            }
                        }
                    }
                }

                return existingRoute;
            }
        }

        /// <summary>
        /// Moves the route to the end of routeHistory, adding it when it is not found, and then
        /// trims the oldest routes so that at most 100 remain.
        /// </summary>
        public void FindConfig(SolutionConverter route)
        {
            lock (routeHistory)
            {
                // calls search a lot... the route is likely to be at the end of the list (but not at the very end if we have 2 routes)
                // first check last
                if (routeHistory.Count > 0 && routeHistory[routeHistory.Count - 1] == route) return;

                // preserve LIST order, remove before re-adding
                for (int i = routeHistory.Count - 2; i >= 0; i--)
                {
                    // The scan from the end stops at the first match, so only one earlier copy is
                    // removed before the route is re-added.
                    if (routeHistory[i] == route)
                    {
                        routeHistory.RemoveAt(i);
                        break;
                    }
                }

                routeHistory.Add(route);

                // Removing from the front drops the routes that were used least recently.
                while (routeHistory.Count > 100)
                {
                    routeHistory.RemoveAt(0);
                }

            }
        }

        /// <summary>
        /// return as many traces before given trace as possible, but at most maxCount
        /// </summary>
        private System.Collections.Generic.List<PackageService> LoadVector(DateTime trace, int maxCount)
        {
            // Collects up to maxCount traces earlier than the given time. Pending entries come
            // first, newest first; then session sample sets are scanned from the end of RemoveNode
            // to fill the rest.
            var startingPoint = channelCloseCommandController.Where((p) => p.Value.Trace.TraceDatime < trace);
            var query = startingPoint.OrderByDescending(p => p.Value.Trace.TraceDatime).Take(maxCount).Select(p => p.Value.Trace);

            // backfill missing started traces
            var result = query.ToList();
            // The backfill skips any sample set that is not strictly older than both the given
            // time and the last trace collected so far, and it stops at maxCount. Example:
            // maxCount 4 with one pending earlier trace leaves room for three from the session.
            for (int i = CurrentSession.SampleSets.RemoveNode.Count - 1; i >= 0; i--)
            {
                if (result.Count >= maxCount) break;

                var olderTrace = CurrentSession.SampleSets.RemoveNode[i];
                if (olderTrace.TraceDatime >= trace)
                {
                    continue;
                }
                var last = result.LastOrDefault();
                if (last != null && olderTrace.TraceDatime >= last.TraceDatime)
                    continue;

                result.Add(olderTrace);
            }

            return result;
        }

        /// <summary>
        /// Copies a reply's host for its hop into every other pending entry that asked for that hop
        /// and has no result there yet. This happens only for replies that are neither from the
        /// target IP nor a target probe.
        /// </summary>
        void DisconnectImage(PartitionResolver current, PacketInformation response)
        {
            // update other running PTs
            if (!response.IsTargetIP)// dont take over for targetIP => because this can be a nonexisting ip, and we might then overwrite good hosts...
            {
                if (!response.IsTargetProbe)// dont take over if it was a probe... i know the host is existing in this case...
                {
                    foreach (PartitionResolver tracord in channelCloseCommandController.Values)
                    {
                        if (tracord != current)
                        {
                            // only if not present! (otherwise route might become ipNr.2.2.2.2 which it is on very rare occasions causing havoc everywhere)
                            if (tracord.Results.Length > response.Hop && tracord.Results[response.Hop] == null)
                            {
                                // TimeOut or NotParticipating; and host recognized already... ===> can just set it as TimeOut or NotParticipating!
                                if (response.IsTimeoutOrNotParticipating)
                                {
                                    // A timeout for a hop where the other entry has no host sets
                                    // EmptyHost only when the hop is below that entry's
                                    // QuoteDirectory; either way, this reply is then finished for
                                    // that entry.
                                    if (!tracord.RebuildConfig.Hosts.HasHostAtHop(response.Hop))
                                    {
                                        if (tracord.QuoteDirectory <= response.Hop)
                                        {
                                            continue;
                                        }
                                        tracord.RebuildConfig.Hosts[response.Hop] = targetHost.EmptyHost;
                                        tracord.RegisterForm();
                                        continue;
                                    }
                                }

                                // The reply is copied only when the two entries agree. A veto
                                // comes from any shared hop where the entries hold different hosts
                                // and Utils.SolutionSerializerDirectoryTable.AllocateDirectory
                                // accepts both addresses, and also from a timeout at a hop the
                                // other entry already fills.
                                bool useFromResponse = true;
                                foreach (KeyValuePair<ushort, SymbolEditor> kp in tracord.RebuildConfig.Hosts)
                                {
                                    if (kp.Key == response.Hop)
                                    {
                                        if (response.IsTimeoutOrNotParticipating)
                                        {
                                            // this probably never happens!!
                                            // because timeout does not yield an IP
                                            useFromResponse = false;
                                            break;
                                        }
                                    }
                                    if (current.RebuildConfig.Hosts.TryGetHost(kp.Key, out SymbolEditor tempHost))
                                    {
                                        // only if it is another host
                                        if (tempHost != kp.Value)
                                        {
                                            // make sure both of them were recognized...
                                            if (Utils.SolutionSerializerDirectoryTable.AllocateDirectory(tempHost.IPAddress) && Utils.SolutionSerializerDirectoryTable.AllocateDirectory(kp.Value.IPAddress))
                                            {
                                                // both were stored as KNOWN / RESPONDED / RECOGNIZED... but they sill are not the SAME
                                                // this can be seen as a ROUTE CHANGE???
                                                useFromResponse = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (useFromResponse)
                                {
                                    // A host is replaced only when it is missing, null or does not
                                    // match the reply address. It is then looked up or added as in
                                    // ChangeDomain and removed from the entry's other hops.
                                    if (!tracord.RebuildConfig.Hosts.HasHostAtHop(response.Hop) ||
                                        tracord.RebuildConfig.Hosts[response.Hop] == null ||
                                        tracord.RebuildConfig.Hosts[response.Hop].PublishAssembly(response.ReplyAddress) == false)
                                    {
                                        // create new
                                        List<SymbolEditor> possibleHosts = tracord.FindConfig(response.ReplyAddress);
                                        SymbolEditor newHost = targetHost.GetOrAddHost(ownHandle, string.Empty, response.ReplyAddress, string.Empty, possibleHosts);
                                        tracord.RebuildConfig.Hosts[response.Hop] = newHost;
                                        tracord.RegisterForm();
                                        tracord.RebuildConfig.Hosts.RemoveHostsNotAtHop(newHost, response.Hop);
                                        tracord.RegisterForm();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports one hop of a trace to DeviceStream: the host ID at that hop, trace time,
        /// interval, completion state and that hop's latency. Nothing is sent when the trace's
        /// route has no host at the hop.
        /// </summary>
        void SaveMethod(PackageService daten, ushort currentHop)
        {
            if (DeviceStream == null) return;

            if (daten.QuoteDirectory.Hosts.HasHostAtHop(currentHop))
            {
                SymbolEditor currentHostP = daten.QuoteDirectory.Hosts[currentHop];

                TreeNodeType TD = new TreeNodeType(collectorID, currentHostP.HostID, daten.TraceDatime);
                TD.HopNumber = currentHop;
                TD.TraceInterval = daten.TraceInterval;
                TD.TraceComplete = daten.IsComplete;
                TD.Latency = daten.HostLatencies[currentHop];
                var bb = daten.QuoteDirectory.Hosts.GetHostIDs();
                // Host IDs are attached only when DriveTree.QuoteDirectory accepts this trace time
                // against the last attach time and BatchBuildRegistry finds the IDs changed; they
                // then become the new reference.
                if (DriveTree.QuoteDirectory(daten.TraceDatime, referenceHostIDsTime))
                {
                    if (BatchBuildRegistry(bb))
                    {
                        TD.RouteHosts = bb;
                        referenceHostIDs = TD.RouteHosts;
                        referenceHostIDsTime = daten.TraceDatime;
                    }
                }
                DeviceStream(TD);
            }
        }

        /// <summary>
        /// True when the IDs differ from referenceHostIDs, meaning there is no reference yet, the
        /// lengths differ, or any position differs. Example: reference {3,5,9} against current
        /// {3,5,8} gives true, and identical arrays give false.
        /// </summary>
        bool BatchBuildRegistry(int[] currentHostIPs)
        {
            if (referenceHostIDs == null || referenceHostIDs.Length != currentHostIPs.Length)
                return true;
            for (int i = 0; i < referenceHostIDs.Length; i++)
            {
                if (referenceHostIDs[i] != currentHostIPs[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Holder for the entry that ChangeDomain is working on.
        /// </summary>
        class TextFileInfo
        {
            public PartitionResolver current;
        }

        /// <summary>
        /// Used with List.ForEach in ChangeDomain: reports the queued hop of the queued entry's
        /// trace through SaveMethod.
        /// </summary>
        void ChangeAssembly(PageSettings tlImgFilterSettings)
        {
            SaveMethod(tlImgFilterSettings.DestructiveTraceInfo.Trace, tlImgFilterSettings.Hop);
        }
    }
}
