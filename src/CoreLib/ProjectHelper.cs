using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Utils;

namespace CoreLib
{
    /// <summary>
    /// The time graph of one host of a collector: the viewed time window, cut into PlotPointCount
    /// points of TicksPerPoint ticks each, and the collector's samples of the host bucketed per
    /// point. MenuInfo keeps one per host and CommandSite draws it.
    /// </summary>
    public class ProjectHelper : IDisposable
    {
        /// <summary>
        /// The latency grid of a graph: the y position of each grid line from the chart top, one
        /// per LatencyIncrement above zero.
        /// </summary>
        public class DiskResolver
        {
            public List<double> LatencyHeights = new List<double>();
            public float LatencyIncrement;
        }

        DockingPaneEventArgs[] buckets;
        Tuple<DateTime, long, int> bucketsKey;

        /// <summary>
        /// The maximum latency scale of the graph; MenuInfo sets it to its RegisterForm.
        /// </summary>
        public Func<ProjectHelper, float> mp;

        /// <summary>
        /// A failure while reading the collector's points.
        /// </summary>
        public event NetworkList QuoteDirectory;

        // Raised from the graph's view: a new right edge and period for every graph (MenuInfo
        // aligns them), a request to close the graph, and the graph selected. Nothing in this
        // program has that view, so they are only subscribed.
        public event Action<ProjectHelper, DateTime, TimeSpan> ViewOutline;

        public event Action<ProjectHelper> RegisterForm;

        public event Action PublishAssembly;

        public ICollector Collector { get; private set; }

        public BasicHost Host { get; private set; }

        public ControlFactory GraphTemporals { get; private set; }

        public BookmarkScope TickMarks { get; private set; }

        public int HopNumber { get; set; }

        public bool IsHighlighted { get; set; }

        public Func<bool> IsJitterEnabled { get; set; }

        public int PlotPointCount { get; set; }

        /// <summary>
        /// Ten minutes until the graph options give a period.
        /// </summary>
        public TimeSpan ViewPeriod { get; set; } = TimeSpan.FromMinutes(10);

        public DateTime ViewRightTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// MinValue while the right edge is unset.
        /// </summary>
        public DateTime ViewLeftTime => ViewRightTime == DateTime.MinValue ? DateTime.MinValue : ViewRightTime - ViewPeriod;

        public long TicksPerPoint => ViewPeriod.Ticks / Math.Max(1, PlotPointCount);

        public DateTime MostRecentTime { get; set; } = DateTime.MinValue;

        public DateTime OldestPossibleTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The highest bucket latency of the points last built.
        /// </summary>
        public float MaxLatency { get; private set; }

        /// <summary>
        /// The viewed period in whole seconds, e.g. 00:10:00.
        /// </summary>
        public string GraphTimeLabel => TimeSpan.FromSeconds(Math.Round(ViewPeriod.TotalSeconds)).ToString();

        public string Key => UpdateNetwork(Collector.CollectorID, Host.HostID);

        public static string UpdateNetwork(string collectorID, int hostID)
        {
            return collectorID + "/" + hostID;
        }

        /// <summary>
        /// Binds the graph to a host of a collector and takes the window and trace times of the
        /// shared graph options.
        /// </summary>
        public void ChangePath(ICollector collector, IHost host, FunctionSettings timebar, ControlFactory graphTemporals, LicenseStatusMode effectiveMode)
        {
            Collector = collector;
            Host = (BasicHost)host;
            GraphTemporals = graphTemporals;
            TickMarks = new BookmarkScope(this, timebar);
            if (graphTemporals.TimeGraphPeriod != TimeSpan.Zero)
            {
                ViewPeriod = graphTemporals.TimeGraphPeriod;
            }
            MostRecentTime = graphTemporals.MostRecentTrace;
            OldestPossibleTime = graphTemporals.OldestTrace;
            ViewRightTime = graphTemporals.TimeGraphRightTime != DateTime.MinValue ? graphTemporals.TimeGraphRightTime : MostRecentTime;
        }

        /// <summary>
        /// One bucket per point, numbered from the left, filled from the collector's data points
        /// of the host; a point whose probes all went unanswered gets PackageInvoker.lastTimer. A
        /// bucket's connector is the latency of the last point before it with data, so the marks
        /// join up.
        /// </summary>
        public DockingPaneEventArgs[] GeneratePath()
        {
            var count = Math.Max(0, PlotPointCount);
            var ticks = TicksPerPoint;
            var end = ToolboxQueueDirectoryTable.AllocateDirectory(ViewRightTime, ticks);
            var key = Tuple.Create(end, ticks, count);
            if (buckets != null && key.Equals(bucketsKey))
            {
                return buckets;
            }
            var result = new DockingPaneEventArgs[count];
            for (var i = 0; i < count; i++)
            {
                result[i] = new DockingPaneEventArgs { BucketNumber = i };
            }
            float max = 0;
            var previous = float.NaN;
            if (ViewRightTime != DateTime.MinValue && count > 0 && ticks > 0)
            {
                var start = end - TimeSpan.FromTicks(ticks * count);
                try
                {
                    var data = (ComponentConverter.DataPointBuckets)Collector.GetDataPointBuckets(Host.HostID, start, end, ticks, IsJitterEnabled());
                    for (var j = 0; j < data.Times.Length; j++)
                    {
                        var i = (int)((data.Times[j] - start).Ticks / ticks);
                        if (i < 0 || i >= count)
                        {
                            continue;
                        }
                        var bucket = result[i];
                        var good = data.TotalCounts[j] - data.LostCounts[j];
                        bucket.currentFilter = true;
                        bucket.LatencyCount = (short)Math.Min(good, short.MaxValue);
                        bucket.LostPacketCount = (short)Math.Min(data.LostCounts[j], short.MaxValue);
                        bucket.AverageLatency = good > 0 ? data.Latencies[j] : PackageInvoker.lastTimer;
                        if (data.Jitters != null)
                        {
                            bucket.Jitter = data.Jitters[j];
                        }
                        bucket.AverageLatencyConnector = previous;
                        if (good > 0)
                        {
                            previous = bucket.AverageLatency;
                            max = Math.Max(max, bucket.AverageLatency);
                        }
                    }
                }
                catch (Exception exception)
                {
                    QuoteDirectory?.Invoke(exception);
                }
            }
            MaxLatency = max;
            buckets = result;
            bucketsKey = key;
            return result;
        }

        /// <summary>
        /// The latency the graph is scaled to.
        /// </summary>
        public float SearchAssistant()
        {
            return mp(this);
        }

        /// <summary>
        /// Grid lines at a round step (1, 2, 5, 10, 20, 50 ... ms) at least 40 px apart, when the
        /// display settings show latency lines.
        /// </summary>
        public DiskResolver RegisterDevice(DisplaySettings displaySettings, double height)
        {
            var maxLatency = SearchAssistant();
            var scale = new DiskResolver { LatencyIncrement = 1 };
            var steps = new[] { 1f, 2f, 5f };
            for (var i = 1; scale.LatencyIncrement / maxLatency * height < 40; i++)
            {
                scale.LatencyIncrement = steps[i % 3] * (float)Math.Pow(10, i / 3);
            }
            for (var latency = scale.LatencyIncrement; displaySettings.ShowLatencyLines && latency < maxLatency; latency += scale.LatencyIncrement)
            {
                scale.LatencyHeights.Add(height - latency / maxLatency * height);
            }
            return scale;
        }

        /// <summary>
        /// The point position of a time, counted from the left edge.
        /// </summary>
        public double ChangeAssembly(DateTime time)
        {
            return (time - ViewLeftTime).Ticks / (double)TicksPerPoint;
        }

        /// <summary>
        /// The collector's comments: all of them, or only those in the viewed window.
        /// </summary>
        public List<IComment> DetachReference(bool all)
        {
            return Collector.GetComments().Where(c => all || (c.Date >= ViewLeftTime && c.Date <= ViewRightTime)).ToList();
        }

        /// <summary>
        /// A new point at the given time; true when it falls in the viewed window, whose buckets
        /// are then built again.
        /// </summary>
        public bool DeployNode(DateTime time)
        {
            var inView = time > ViewLeftTime && time <= ToolboxQueueDirectoryTable.AllocateDirectory(ViewRightTime, TicksPerPoint);
            if (inView)
            {
                buckets = null;
            }
            return inView;
        }

        /// <summary>
        /// Drops the buckets built, so the next GeneratePath reads the collector again; true
        /// after a snapshot drew at its own point count.
        /// </summary>
        public void RemoveNode(bool drop)
        {
            if (drop)
            {
                buckets = null;
            }
        }

        /// <summary>
        /// The collector changed state: the samples are read again.
        /// </summary>
        public void DeleteOptions()
        {
            buckets = null;
        }

        /// <summary>
        /// Points were added in the window: the samples are read again.
        /// </summary>
        public void DetachDevice()
        {
            buckets = null;
        }

        /// <summary>
        /// The shared latency scale changed: the samples are read again.
        /// </summary>
        public void SortAction()
        {
            buckets = null;
        }

        public void BatchBuildRegistry()
        {
            buckets = null;
        }

        public void Dispose()
        {
            buckets = null;
            QuoteDirectory = null;
            ViewOutline = null;
            RegisterForm = null;
            PublishAssembly = null;
        }
    }
}
