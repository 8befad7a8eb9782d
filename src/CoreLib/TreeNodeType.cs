using System;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// One traced hop, raised through the collector's TraceHopEvent.
    /// </summary>
    public class TreeNodeType : ITraceEventArgs
    {
        public TreeNodeType(string collectorID, int hostID, DateTime traceDate)
        {
            CollectorID = collectorID;
            HostID = hostID;
            TraceDate = traceDate;
        }

        public string CollectorID { get; }
        public int HostID { get; }
        public DateTime TraceDate { get; }
        public ushort HopNumber { get; set; }
        public TimeSpan TraceInterval { get; set; }
        public long TraceNumber { get; set; }
        public bool TraceComplete { get; set; }
        public int[] RouteHosts { get; set; }
        public float Latency { get; set; }
    }
}
