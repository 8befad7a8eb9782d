using System;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// One row of the trace grid: a hop, its host and the host's statistics over the focus range.
    /// The statistic values are read from Stats through the stat-def set (ConnectionLayout).
    /// </summary>
    public class DockingPaneHelper
    {
        private DriveInvoker previousHop;
        private DriveInvoker nextHop;
        private float routeMaximum = float.NaN;
        private bool zeroSamplesInSet;
        private bool hasTimegraph;
        private string hostName;
        private string displayName;

        public DockingPaneHelper(int hop)
        {
            Hop = hop;
        }

        public int Hop { get; private set; }

        public IHost Host { get; set; }

        public bool IsTarget { get; private set; }

        public StubStream Stats { get; private set; }

        public ICollector Collector { get; set; }

        public CollectorStatus CollectorStatus { get; set; }

        public string ConfigName { get; set; }

        public string SentinelName { get; set; }

        public float LastLatency => Value(d => d.LastLatency, float.NaN);

        public float Average => Value(d => d.Average, float.NaN);

        public float Minimum => Value(d => d.Minimum, float.NaN);

        public float Maximum => Value(d => d.Maximum, float.NaN);

        public int TotalPacketCount => Value(d => d.TotalPacketCount, 0);

        public int LostPacketCount => Value(d => d.LostPacketCount, 0);

        public int GoodPacketCount => TotalPacketCount - LostPacketCount;

        /// <summary>
        /// Lost packets as a percentage of all packets; 0 with no packets.
        /// </summary>
        public float PacketLoss => TotalPacketCount > 0 ? LostPacketCount * 100f / TotalPacketCount : 0f;

        public bool ShouldDrawPacketLoss => !zeroSamplesInSet && LostPacketCount > 0;

        private T Value<T>(Func<ConnectionLayout, SelectionInfo<T>> def, T fallback)
        {
            return Stats?.StatDefs == null ? fallback : Stats.GetValue(def(Stats.StatDefs), fallback);
        }

        /// <summary>
        /// Readies a new row: no statistics and no neighbour summaries yet.
        /// </summary>
        public void AllocateDirectory()
        {
            Stats = null;
            previousHop = null;
            nextHop = null;
        }

        /// <summary>
        /// Places the row on a hop with its host; true when any of them changed. A new host drops
        /// the statistics of the old one.
        /// </summary>
        public bool QuoteDirectory(int hop, bool isTarget, IHost host)
        {
            bool changed = Hop != hop || IsTarget != isTarget || Host != host;
            if (Host != host)
            {
                Stats = null;
            }
            Hop = hop;
            IsTarget = isTarget;
            Host = host;
            return changed;
        }

        /// <summary>
        /// The host's DNS name was resolved; true when the names differ from the last ones.
        /// </summary>
        public bool QuoteDirectory(string hostName, string displayName)
        {
            if (this.hostName == hostName && this.displayName == displayName)
            {
                return false;
            }
            this.hostName = hostName;
            this.displayName = displayName;
            return true;
        }

        /// <summary>
        /// Takes the host's new statistics; true when a shown value changed.
        /// </summary>
        public bool ViewOutline(IRouteHostStat stats)
        {
            var before = (LastLatency, Average, Minimum, Maximum, TotalPacketCount, LostPacketCount);
            Stats = (StubStream)stats;
            return !before.Equals((LastLatency, Average, Minimum, Maximum, TotalPacketCount, LostPacketCount));
        }

        /// <summary>
        /// The nearest hops above and below that have statistics; true when either changed.
        /// </summary>
        public bool BuildCondition(DriveInvoker previous, DriveInvoker next)
        {
            bool changed = !DriveInvoker.QuoteDirectory(previousHop, previous, ConnectionInfo.LIMIT)
                || !DriveInvoker.QuoteDirectory(nextHop, next, ConnectionInfo.LIMIT);
            previousHop = previous;
            nextHop = next;
            return changed;
        }

        /// <summary>
        /// The route-wide maximum latency; true when it changed.
        /// </summary>
        public bool TestDeployment(float maximum)
        {
            if (PackageInvoker.QuoteDirectory(routeMaximum, maximum, ConnectionInfo.LIMIT))
            {
                return false;
            }
            routeMaximum = maximum;
            return true;
        }

        /// <summary>
        /// Whether no row of the route has packets; true when it changed.
        /// </summary>
        public bool RebuildConfig(bool zeroSamples)
        {
            if (zeroSamplesInSet == zeroSamples)
            {
                return false;
            }
            zeroSamplesInSet = zeroSamples;
            return true;
        }

        /// <summary>
        /// Whether the host has a time graph open; true when it changed.
        /// </summary>
        public bool ChangeDomain(bool timegraph)
        {
            if (hasTimegraph == timegraph)
            {
                return false;
            }
            hasTimegraph = timegraph;
            return true;
        }
    }
}
