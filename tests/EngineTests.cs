using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CoreLib;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The engine as the start joins it: real ICMP probes (root) to 127.0.0.1, or to an address in
    /// a network namespace the test makes; statistics read through the grid row DockingPaneHelper.
    /// </summary>
    public class EngineTests : EngineTestBase
    {
        private readonly string sessionID = "engine-1";
        private StreamLoader engine;

        public EngineTests() : base("engine")
        {
            engine = StartEngine(new InProcessServerTransport(), out _, out _);
        }

        private ComponentConverter Trace(string target)
        {
            engine.CreateNewTrace(target, IPAddress.Parse(target), null, null, TimeSpan.FromSeconds(1), sessionID, true);
            return engine.CleanWindow(sessionID);
        }

        /// <summary>
        /// The grid rows of the route over the range, one per host, keyed by host ID.
        /// </summary>
        private Dictionary<int, DockingPaneHelper> Rows(ICollector collector, DateTime start, DateTime end)
        {
            IRouteHostStats stats = collector.GetTraceStats(start, end, engine.StatDefs.ChangeDomain());
            stats.SetStatDefs(engine.StatDefs);
            var rows = new Dictionary<int, DockingPaneHelper>();
            foreach (IRouteHostStat stat in stats.Stats)
            {
                var row = new DockingPaneHelper(rows.Count + 1);
                row.QuoteDirectory(rows.Count + 1, stat.HostID == collector.TargetHost.HostID, collector.GetHost(stat.HostID));
                row.ViewOutline(stat);
                rows[stat.HostID] = row;
            }
            return rows;
        }

        private DockingPaneHelper TargetRow(ICollector collector) => Rows(collector, DateTime.MinValue, DateTime.MaxValue).GetValueOrDefault(collector.TargetHost.HostID);

        private static void Run(string command)
        {
            var process = Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { RedirectStandardError = true });
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, command + ": " + process.StandardError.ReadToEnd());
        }

        [Theory]
        [InlineData("127.0.0.1")]
        [InlineData("::1")]
        public void TraceOfLoopbackFindsTheTargetAtHopOneWithRealLatencies(string target)
        {
            var collector = Trace(target);
            WaitFor(() => collector.Entities.SampleSets.Count >= 3);

            Assert.Equal(CollectorStatus.Running, collector.GetStatus());
            Assert.Equal(IPAddress.Parse(target), collector.TargetHost.IPAddress);
            var row = TargetRow(collector);
            Assert.Equal(1, row.Hop);
            Assert.True(row.IsTarget);
            Assert.True(row.TotalPacketCount >= 3);
            Assert.Equal(0, row.LostPacketCount);
            Assert.True(row.Average > 0 && row.Average < 100);
            Assert.True(row.Minimum <= row.Average && row.Average <= row.Maximum);
            Assert.True(collector.GetTargetHostAverageLatency(DateTime.MinValue, DateTime.MaxValue) > 0);
        }

        /// <summary>
        /// The managed generator matches IPv6 echo replies, which come without an IP header.
        /// </summary>
        [Fact]
        public void ManagedGeneratorMatchesIPv6EchoReplies()
        {
#pragma warning disable CS0618
            var generator = new ConfigConverter { ThreadPrioritySetter = () => { } };
#pragma warning restore CS0618
            var answer = new System.Threading.Tasks.TaskCompletionSource<Seldevel.PacketGenerator.PacketInformation>();
            generator.OnPacketResponse += (s, p) => answer.TrySetResult(p);
            generator.Start();
            generator.SendPackets(new Seldevel.PacketGenerator.PacketInformation("managed", DateTime.UtcNow, IPAddress.IPv6Loopback, ConfigConverter.VersionString, 64, 64, TimeSpan.FromSeconds(2), TimeSpan.Zero, 0, new byte[0], true, null));
            Assert.True(answer.Task.Wait(10000));
            generator.Stop();
            Assert.False(answer.Task.Result.IsTimeout);
            Assert.Equal(IPAddress.IPv6Loopback, answer.Task.Result.ReplyAddress);
        }

        [Fact]
        public void StatisticsCountOnlyTheSamplesInTheRange()
        {
            var collector = Trace("127.0.0.1");
            WaitFor(() => collector.Entities.SampleSets.Count >= 4);
            collector.Pause();
            Thread.Sleep(1500);
            List<DateTime> times = collector.Entities.SampleSets.RemoveNode.Select(s => s.TraceDatime).ToList();
            int target = collector.TargetHost.HostID;

            Assert.Equal(times.Count, Rows(collector, times[0], times[times.Count - 1])[target].TotalPacketCount);
            Assert.Equal(2, Rows(collector, times[1], times[2])[target].TotalPacketCount);
            Assert.Empty(Rows(collector, times[times.Count - 1].AddMinutes(1), DateTime.MaxValue));
        }

        [Fact]
        public void PauseStopsSamplesResumeRestartsThemAndCloseRemovesTheCollector()
        {
            var collector = Trace("127.0.0.1");
            WaitFor(() => collector.Entities.SampleSets.Count >= 2);

            Assert.Equal(CollectorStatus.Paused, collector.Pause());
            Thread.Sleep(1500);
            int paused = collector.Entities.SampleSets.Count;
            Thread.Sleep(2500);
            Assert.Equal(paused, collector.Entities.SampleSets.Count);

            Assert.Equal(CollectorStatus.Running, collector.Start());
            WaitFor(() => collector.Entities.SampleSets.Count > paused);

            engine.CloseCollector(collector.CollectorID);
            Assert.Equal(CollectorStatus.Closed, collector.GetStatus());
            Assert.Null(engine.CleanWindow(sessionID));
            Assert.False(engine.ContainsCollectorKey(collector.CollectorID));
        }

        [Fact]
        public void AProbeThatIsNotAnsweredCountsAsLoss()
        {
            // A namespace at the end of a veth pair; its address stops answering echo requests.
            string ns = "engtest" + Environment.ProcessId;
            Run($"ip netns add {ns} && ip link add {ns}a type veth peer name {ns}b && ip link set {ns}b netns {ns} && ip addr add 10.213.7.1/30 dev {ns}a && ip link set {ns}a up && ip netns exec {ns} ip addr add 10.213.7.2/30 dev {ns}b && ip netns exec {ns} ip link set {ns}b up");
            try
            {
                var collector = Trace("10.213.7.2");
                WaitFor(() => collector.TargetHost != null && TargetRow(collector)?.GoodPacketCount >= 2, 40);
                Run($"ip netns exec {ns} sysctl -qw net.ipv4.icmp_echo_ignore_all=1");
                int good = TargetRow(collector).GoodPacketCount;

                WaitFor(() => TargetRow(collector)?.LostPacketCount >= 2, 40);
                var row = TargetRow(collector);
                Assert.True(row.GoodPacketCount <= good + 1);
                Assert.Equal(row.TotalPacketCount, row.GoodPacketCount + row.LostPacketCount);
                Assert.True(row.PacketLoss > 0 && row.ShouldDrawPacketLoss);
            }
            finally
            {
                Run($"ip netns del {ns}");
            }
        }
    }
}
