using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CoreLib
{
    /// <summary>
    /// One trace in flight: its sample, the route it was started from, and the answer of every
    /// probe sent for it (slot 0 is the target probe, slot n the probe with hop limit n).
    /// </summary>
    public class PartitionResolver
    {
        /// <summary>
        /// The highest hop probed.
        /// </summary>
        public const int currentFilter = 30;

        /// <summary>
        /// One probe answer: the replying address and the latency (or a PackageInvoker marker).
        /// </summary>
        public class DiskStream
        {
            public IPAddress currentFilter;
            public float cft;
        }

        DiskStream[] results;

        public PartitionResolver(PackageService trace, SolutionConverter matchingRoute, ushort hopCount, bool hopCountFixed)
        {
            Trace = trace;
            MatchingRoute = matchingRoute;
            results = new DiskStream[hopCount];
            TargetPositioningHop = (ushort)(hopCount - 1);
            AllocateDirectory = hopCountFixed;
        }

        public PackageService Trace { get; }

        /// <summary>
        /// The route the trace was started from; null when the session had none.
        /// </summary>
        public SolutionConverter MatchingRoute { get; }

        public DiskStream[] Results => results;

        /// <summary>
        /// The route being built by this trace.
        /// </summary>
        public SolutionConverter RebuildConfig => Trace.QuoteDirectory;

        /// <summary>
        /// The trace's latencies by hop.
        /// </summary>
        public AssemblySet TestDeployment => Trace.HostLatencies;

        /// <summary>
        /// True when the full hop limit was probed.
        /// </summary>
        public bool AllocateDirectory { get; }

        public ushort TargetPositioningHop { get; set; }

        public float TargetProbeResult { get; set; } = PackageInvoker.aqn;

        public bool AddedToEntities { get; set; }

        public bool PacketsWereRefused { get; set; }

        public bool CreatedNewRoute { get; set; }

        /// <summary>
        /// True once the target answered a hop-limited probe, so its hop is known.
        /// </summary>
        public bool ViewOutline => Trace.TargetPositionerResponded;

        /// <summary>
        /// The deepest hop still taken into account.
        /// </summary>
        public ushort QuoteDirectory => (ushort)Math.Min(TargetPositioningHop, results.Length - 1);

        /// <summary>
        /// True while probes beyond the target's hop are still out.
        /// </summary>
        public bool DoingRouteDiscovery => results.Length > TargetPositioningHop + 1;

        /// <summary>
        /// True once the target probe answered.
        /// </summary>
        public bool BuildCondition => results[0] != null;

        /// <summary>
        /// True once every probe answered.
        /// </summary>
        public bool PublishAssembly => results.All(r => r != null);

        /// <summary>
        /// Keeps the latencies in step with the route after its hosts changed: hops past its last
        /// hop are dropped, hops without a latency get the no-latency marker.
        /// </summary>
        public void RegisterForm()
        {
            lock (TestDeployment)
            {
                ushort last = RebuildConfig.Hosts.LastHopNumber;
                foreach (ushort hop in TestDeployment.Keys.Where(h => h > last).ToList())
                    TestDeployment.Remove(hop);
                for (ushort hop = 1; hop <= last; hop++)
                    if (!TestDeployment.ContainsKey(hop))
                        TestDeployment[hop] = PackageInvoker.idToken;
            }
        }

        /// <summary>
        /// Drops the probes past the target's hop.
        /// </summary>
        public void ClearAssistant(ushort targetHop)
        {
            Array.Resize(ref results, targetHop + 1);
        }

        /// <summary>
        /// Makes room for hopCount more probes past the last one.
        /// </summary>
        public void ChangeDomain(int hopCount)
        {
            Array.Resize(ref results, results.Length + hopCount);
            TargetPositioningHop = (ushort)(results.Length - 1);
        }

        /// <summary>
        /// The hosts of the route the trace started from that have the address.
        /// </summary>
        public List<SymbolEditor> FindConfig(IPAddress address)
        {
            if (MatchingRoute == null)
                return new List<SymbolEditor>();
            return MatchingRoute.Hosts.Where(h => h.Value.PublishAssembly(address)).Select(h => h.Value).ToList();
        }
    }
}
