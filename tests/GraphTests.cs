namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using CoreLib;
    using Remoting;
    using Seldevel.Providers;
    using Seldevel.Settings;
    using Xunit;

    /// <summary>
    /// Graphs: the time graphs of a running trace of 127.0.0.1 (CommandSite's drawing of them ends
    /// at the hidden colour palette).
    /// </summary>
    public class GraphTests : EngineTestBase
    {
        public GraphTests() : base("graph") { }

        /// <summary>
        /// The engine as the start joins it, a trace of 127.0.0.1 every second, and the client's
        /// view of that trace (SymbolAttribute) on the engine's own IPingServer.
        /// </summary>
        private SymbolAttribute StartTrace(out ComponentConverter collector, int seconds, bool subscribe)
        {
            var engine = StartEngine(new InProcessServerTransport(), out TreeNodeAttribute licence, out SettingStorage storage);

            engine.CreateNewTrace("127.0.0.1", IPAddress.Loopback, null, null, TimeSpan.FromSeconds(1), "graph-1", true);
            var traced = engine.CleanWindow("graph-1");
            WaitFor(() => traced.TargetHost != null && traced.GetHost(traced.TargetHost.HostID) != null, 30);
            Thread.Sleep(seconds * 1000);

            var client = storage.GetClientSettings();
            var columns = OutlineStack.AllocateDirectory(PrecisionConverter.TARGETCOLUMNS, licence.GetCurrent().EffectiveMode, ConnectionLayout.StatU);
            columns.StatDefs = new ConnectionLayout(engine.GetAllHostStatDefs().Result);
            var trace = new SymbolAttribute(engine, licence, client.GetDefaultConfiguration().DisplaySettings, client.General, columns, (action, timeout) => action());
            started.Add(trace);
            trace.ResolveWindow(traced, subscribe);
            collector = traced;
            return trace;
        }

        [Fact]
        public void ATimeGraphFollowsTheRunningTraceAndHoldsItsSamples()
        {
            var trace = StartTrace(out ComponentConverter collector, 3, true);
            trace.ho.IsLiveScrolling = true;
            ProjectHelper graph = trace.ExtractAction(collector.TargetHost);

            // Each new trace of the host moves the graph's newest time and right edge, and gives
            // it the host's hop.
            WaitFor(() => graph.MostRecentTime != DateTime.MinValue, 30);
            var first = graph.MostRecentTime;
            WaitFor(() => graph.MostRecentTime > first, 30);
            Assert.Equal(1, graph.HopNumber);
            Assert.Equal(graph.MostRecentTime, graph.ViewRightTime);

            // Over its ten-minute window, one point a second, the graph's points are the
            // collector's samples of the host: each a real latency, joined to the one before.
            graph.PlotPointCount = 600;
            var points = graph.GeneratePath().Where(b => b.HasData).ToList();
            Assert.True(points.Count >= 4);
            Assert.All(points, b => Assert.True(b.AverageLatency >= 0 && b.AverageLatency < 1000));
            Assert.All(points.Skip(1), b => Assert.False(float.IsNaN(b.AverageLatencyConnector)));
            Assert.Equal(points.Max(b => b.AverageLatency), graph.MaxLatency);
        }
    }
}
