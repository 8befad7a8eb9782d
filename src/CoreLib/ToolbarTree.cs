using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// One host of a summary: the collector tracing it, the host's id in that collector, and the
    /// host's event source the summary listens to.
    /// </summary>
    public class ToolbarTree : ISummaryItem
    {
        public ICollector Collector { get; set; }

        public string CollectorID { get; set; }

        public int HostID { get; set; }

        /// <summary>
        /// The summary entry's database id; 0 when not stored.
        /// </summary>
        public int DbID { get; set; }

        public IHostEvents HostEvents { get; set; }
    }
}
