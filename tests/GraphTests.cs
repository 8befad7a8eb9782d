namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using CoreLib;
    using Remoting;
    using Seldevel.Providers;
    using Seldevel.Settings;
    using SkiaSharp;
    using Xunit;

    /// <summary>
    /// Graphs: the route table and the time graphs of a running trace of 127.0.0.1, drawn by
    /// CommandSite into a PNG file.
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

#if PENDING_GRAPHTESTS
        // Held out: the drawing stops at CommandSite's first colour. AddinLayout's palette is read
        // from hidden strings (SymbolList.QuoteDirectory(55996) and the others given to
        // RgbColor.FromHex), and so is the number format of the route table's latency cells
        // (QueueService, 47404); the stand-in's tokens are neither colours nor formats.
        [Fact]
        public void TheGraphOfARunningTraceShowsItsRouteTableAndTimeGraphWithItsSamples()
        {
            var trace = StartTrace(out ComponentConverter collector, 6, false);

            string path = Path.Combine(dataFolder, "trace.png");
            CommandSite.SavePng(trace, path, 900, 160);

            // The route table holds the trace's one hop, 127.0.0.1, with the probes it sent.
            var rows = trace.TraceGraphViewModel.TestDeployment();
            Assert.Single(rows);
            Assert.Equal(collector.TargetHost.HostID, rows[0].Host.HostID);
            Assert.True(rows[0].TotalPacketCount >= 5);

            // Its time graph holds the collector's samples: the buckets with data are the ones
            // the collector gives for the host over the graph's window.
            var graph = trace.TgvmCollection.BuildSelection().Single();
            graph.PlotPointCount = 400;
            var points = graph.GeneratePath().Where(b => b.HasData).ToList();
            Assert.True(points.Count >= 5);
            Assert.All(points, b => Assert.True(b.AverageLatency >= 0 && b.AverageLatency < 1000));

            // The image is laid out as CommandSite sizes it: header, the table with its header and
            // summary rows, one graph per hop, the notes and the footer.
            using (var bitmap = SKBitmap.Decode(path))
            {
                Assert.NotNull(bitmap);
                Assert.Equal(900, bitmap.Width);
                Assert.Equal(66 + (1 + 2) * 22 + 160 + collector.GetComments().Count * 22 + 22, bitmap.Height);
            }
        }
#endif
    }
}
