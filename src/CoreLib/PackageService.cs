using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib {
    /// <summary>
    /// Represents a "timeslice" view of a particular traceroute, i.e., a point in
    /// time representing a traceroute, its average values and a number of samples for each hop.
    /// </summary>
    public class PackageService {
        #region Private & Protected Fields 

        private long _traceNumber;
        private int _dbID;
        private SolutionConverter _route;
        private bool _routeChanged;
        private bool _isComplete;
        private bool _isStartTrace;
        private bool _targetPositionerResponded;
        private System.DateTime _traceDatime;
        private TimeSpan _traceInterval;
        private AssemblySet _hostLatencies;
        #endregion // private & protected fields 

        #region Constructors

        public PackageService() { }

        public PackageService(bool isStartTrace, DateTime traceDatime, TimeSpan traceInterval, SolutionConverter solution) {
            if (solution == null)
                throw new Exception("Route cannot be 0 for a traceroute.");
            // Unspecified times are taken as UTC, and Local times are rejected, so every stored
            // trace time is UTC.
            if (traceDatime.Kind == DateTimeKind.Unspecified) {
                traceDatime = DateTime.SpecifyKind(traceDatime, DateTimeKind.Utc);
            }
            if (traceDatime.Kind != DateTimeKind.Utc)
                throw new Exception($"Tracerouteis not UTC time ({traceDatime.Kind})");

            IsStartTrace = isStartTrace;
            TraceDatime = traceDatime;
            TraceInterval = traceInterval;
            // Set through the property so the route's usage counter is bumped, as in the other
            // constructor.
            QuoteDirectory = solution;
            // Latencies are keyed by hop number drawn from the route's host list.
            HostLatencies = AssemblySet.Create(solution.Hosts);
        }

        public PackageService(SolutionConverter solution) {
            if (solution == null)
                throw new Exception("Route cannot be 0 for timeslice.");
            IsStartTrace = false;
            TraceDatime = DateTime.MinValue;
            TraceInterval = TimeSpan.Zero;
            QuoteDirectory = solution;
            HostLatencies = AssemblySet.Create(solution.Hosts);
        }
        #endregion // constructors  

        #region Public Methods & Properties 

        /// <summary>
        /// The DATABASE (not remote via MTR) identifier of the timeslice.
        /// </summary>
        public long TraceNumber {
            get {
                return _traceNumber;
            }
            set {
                _traceNumber = value;
            }
        }

        /// <summary>
        /// The route database identifier of the timeslice.
        /// </summary>
        public int DbID {
            get {
                return _dbID;
            } set {
                _dbID = value;
            }
        }

        /// <summary>
        /// The route representing the timeslice.
        /// </summary>
        public SolutionConverter QuoteDirectory {
            get {
                return _route;
            } set {
                // Reassigning the same route is a no-op, so the counter is never counted twice;
                // assigning null throws at the increment after the old route has already been
                // released.
                if (!ReferenceEquals(_route, value)) {
                    if (_route != null) {
                        --_route.Popularity;
                    }
                    _route = value;
                    ++_route.Popularity;
                }
            }
        }

        /// <summary>
        /// Whether or not the route has changed since the last timeslice
        /// </summary>
        public bool RouteChanged {
            get {
                return _routeChanged;
            } set {
                _routeChanged = value;
            }
        }

        /// <summary>
        /// Whether or not the timeslice is "complete", i.e., all hops found.
        /// </summary>
        public bool IsComplete {
            get {
                return _isComplete;
            } set {
                _isComplete = value;
            }
        }

        /// <summary>
        /// TRUe if this is the start of a traceroute.
        /// </summary>
        public bool IsStartTrace {
            get {
                return _isStartTrace;
            }
            set {
                _isStartTrace = value;
            }
        }

        /// <summary>
        /// True when the target positioner responded in latest traceroute.
        /// </summary>
        public bool TargetPositionerResponded {
            get {
                return _targetPositionerResponded;
            }
            set {
                _targetPositionerResponded = value;
            }
        }

        /// <summary>
        /// When this traceroute or timeslice occurred.
        /// </summary>
        public DateTime TraceDatime {
            get {
                return _traceDatime;
            }
            set {
                _traceDatime = value;
            }
        }

        /// <summary>
        /// The pause between the start of this traceroute and the next (if applicable)
        /// </summary>
        public TimeSpan TraceInterval {
            get {
                return _traceInterval;
            }
            set {
                _traceInterval = value;
            }
        }

        /// <summary>
        /// List of average latencies for hops known.
        /// </summary>
        public AssemblySet HostLatencies {
            get {
                return _hostLatencies;
            }
            set {
                _hostLatencies = value;
            }
        }

        /// <summary>
        /// Tries to get the latency of the average RECEIVED response from the given host.
        /// </summary>
        /// <param name="host">The identity of the host to get the average latency</param>
        /// <param name="latency">OUTPUT: The average latency (in ms) of the REPLYs from the host, or 0 if no average</param>
        /// <returns>TRUE if success, FALSE otherwise</returns>
        public bool AllocateDirectory(SymbolEditor host, out float latency) {
            ushort hopNum = 0;

            if (QuoteDirectory.Hosts.TryGetHopNumber(host, out hopNum)) {
                // Only the latency read is under the lock; the hop lookup on the route runs
                // outside it.
                lock (HostLatencies) {
                    if (HostLatencies.TryGetValue(hopNum, out latency))
                        return true;
                }
            }
            // A miss reports 0, while PublishAssembly reports PackageInvoker.idToken, so callers
            // must not mix the two.
            latency = 0f;
            return false;
        }

        /// <summary>
        /// Gets the latency (received response only) of the given host, if found.
        /// </summary>
        /// <param name="host">The host for which we want the latency</param>
        /// <returns>The latency, or the default latency if not found.</returns>
        public float PublishAssembly(SymbolEditor host) {
            lock (HostLatencies) {
                ushort hopNum = 0;
                if (QuoteDirectory.Hosts.TryGetHopNumber(host, out hopNum)) {
                    float latency;
                    if (HostLatencies.TryGetValue(hopNum, out latency))
                        return latency;
                    else
                        return PackageInvoker.idToken;
                }
                else
                    return PackageInvoker.idToken;
            }
        }

        /// <summary>
        /// Returns a string representing the latency of the particular hop.
        /// </summary>
        /// <param name="hopNum"></param>
        /// <returns></returns>
        public string DisposeAddin(ushort hopNum) {
            return PackageInvoker.RebuildConfig(HostLatencies[hopNum], 2, "", DatabaseSettings.currentFilter);
        }
        #endregion // public methods & properties 

        #region Private & Protected Methods & Properties 

        private void AddLatency(ushort currentPosition, float latency) {
            // Once marked complete, the slice rejects further hops.
            if (IsComplete)
                throw new Exception($"Cannot add position {currentPosition} because timeslice is already complete.");
            HostLatencies.SetRouteLength(currentPosition, latency);
        }
        #endregion // private & protected methods & properties 
    }
}
