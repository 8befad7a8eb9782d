using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// The packet generators and the trace scheduler of the engine: sends each collector's probes
    /// through the generator its settings name, hands the answers back to the collector's tracer,
    /// and starts each next trace when it is due.
    /// </summary>
    public class AspectLoader
    {
        /// <summary>
        /// The generators a collector can choose; the first is the default.
        /// </summary>
        public static readonly List<PacketGenInfo> packetGenInfo = new List<PacketGenInfo>
        {
            new PacketGenInfo { ID = FunctionSet.currentFilter, CreateSettings = info => new StubDictionary(), CreateGenerator = () => new FunctionSet() },
            new PacketGenInfo { ID = ConfigConverter.VersionString, CreateSettings = info => new PcitureSerializer(), CreateGenerator = () => new ConfigConverter() },
        };

        /// <summary>
        /// The generator list as script pages see it.
        /// </summary>
        public static object aaj => packetGenInfo;

        readonly ConcurrentDictionary<string, IPacketGenerator> generators = new ConcurrentDictionary<string, IPacketGenerator>();
        readonly ConcurrentDictionary<string, Tuple<ControlSerializer, Action<Exception>>> tracers = new ConcurrentDictionary<string, Tuple<ControlSerializer, Action<Exception>>>();
        readonly ConcurrentDictionary<Tuple<string, DateTime>, ushort> targetHops = new ConcurrentDictionary<Tuple<string, DateTime>, ushort>();
        readonly List<ToolbarSet> pending = new List<ToolbarSet>();

        /// <summary>
        /// Answers and generator errors for the collector go to its tracer and error handler.
        /// </summary>
        public void AddTracer(string collectorID, ControlSerializer tracer, Action<Exception> onError)
        {
            tracers[collectorID] = Tuple.Create(tracer, onError);
        }

        public void RemoveTracer(string collectorID)
        {
            tracers.TryRemove(collectorID, out _);
            CancelSchedule(collectorID);
        }

        /// <summary>
        /// Sends the probes, each through the generator its packet type names (the default one
        /// for an unknown type).
        /// </summary>
        public void ClearAssistant(PacketInformation[] pinfos)
        {
            foreach (var group in pinfos.GroupBy(p => p.PacketTypeID))
            {
                IPacketGenerator generator = generators.GetOrAdd(group.Key ?? string.Empty, CreateGenerator);
                generator.EnsureStarted();
                generator.SendPackets(group.ToArray());
            }
        }

        IPacketGenerator CreateGenerator(string id)
        {
            PacketGenInfo info = packetGenInfo.FirstOrDefault(i => i.ID == id) ?? packetGenInfo.First();
            IPacketGenerator generator = info.CreateGenerator();
            generator.ThreadPrioritySetter = () => Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            generator.OnPacketResponse += OnPacketResponse;
            generator.ContextException += OnContextException;
            return generator;
        }

        void OnPacketResponse(object sender, PacketInformation response)
        {
            // Answers to probes past a trace's target hop are no longer wanted.
            if (!response.IsTargetProbe && targetHops.TryGetValue(Tuple.Create(response.CollectorID, response.TraceDateTime), out ushort targetHop) && response.Hop > targetHop)
                return;
            if (tracers.TryGetValue(response.CollectorID, out var tracer))
                tracer.Item1.ChangeDomain(response);
        }

        void OnContextException(Exception exception, string collectorID)
        {
            if (collectorID != null && tracers.TryGetValue(collectorID, out var tracer))
                tracer.Item2(exception);
        }

        /// <summary>
        /// The trace found its target at targetHop: answers for deeper hops are dropped.
        /// </summary>
        public void AllocateDirectory(string collectorID, DateTime traceDate, ushort targetHop)
        {
            foreach (var key in targetHops.Keys.Where(k => k.Item2 < traceDate.AddMinutes(-10)))
                targetHops.TryRemove(key, out _);
            targetHops[Tuple.Create(collectorID, traceDate)] = targetHop;
        }

        /// <summary>
        /// Runs the schedule entry's trace when its time (DockingPaneAttribute's clock) comes,
        /// unless the collector's schedule was cancelled before.
        /// </summary>
        public void DisposeAddin(ToolbarSet tcd)
        {
            lock (pending) pending.Add(tcd);
            long wait = Math.Max(0, tcd.When - DockingPaneAttribute.QuoteDirectory());
            Task.Delay(TimeSpan.FromTicks(wait)).ContinueWith(t =>
            {
                bool due;
                lock (pending) due = pending.Remove(tcd);
                if (due)
                    tcd.QuoteDirectory(tcd.TraceInterval);
            });
        }

        public void CancelSchedule(string collectorID)
        {
            lock (pending) pending.RemoveAll(t => t.CollectorID == collectorID);
        }

        /// <summary>
        /// Stops every trace schedule and every generator.
        /// </summary>
        public void ChangeAssembly()
        {
            lock (pending) pending.Clear();
            foreach (IPacketGenerator generator in generators.Values)
                generator.Stop();
            generators.Clear();
        }
    }
}
