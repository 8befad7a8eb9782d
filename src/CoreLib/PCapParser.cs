using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Seldevel.Commands;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// The second reader of LoadPP2: a pcap capture of ICMP echo probes (IPv4; Ethernet, raw IP,
    /// BSD loopback or Linux cooked link layers). The probes to the first echo request's
    /// destination are split into passes (a pass ends when the TTL stops rising or the target
    /// answers); probe n of a pass is hop n, answered by an echo reply or a time-exceeded message.
    /// The passes are written as a trace file and read like one (OutlineDeserializer).
    /// </summary>
    public class PCapParser
    {
        private readonly byte[] fileBytes;
        private readonly ServerType persistence;

        public PCapParser(byte[] fileBytes, List<OutlineSerializer> summaries, ServerType persistence)
        {
            this.fileBytes = fileBytes;
            this.persistence = persistence;
        }

        public event Action OperationCompleted;

        public event Action<float, string> ProgressUpdate;

        public SerializationException SerializationException { get; private set; }

        public string NewSessionID { get; private set; }

        /// <summary>
        /// Makes the engine's collector for a session ID, when the capture is held in memory
        /// rather than stored (as OutlineDeserializer.HoldInMemory).
        /// </summary>
        public Func<string, ComponentConverter> HoldInMemory { get; set; }

        /// <summary>
        /// Reads the capture to the end, then raises OperationCompleted.
        /// </summary>
        public void currentFilter()
        {
            try
            {
                var progress = new ProgressInfo(null);
                progress.ProgressChanged += args => ProgressUpdate?.Invoke(args.ProgressPercent, args.StatusMessage);
                var sessionID = Guid.NewGuid().ToString();
                OutlineDeserializer.Import(new MemoryStream(ToTraceFile()), persistence, sessionID, -1, null, progress, HoldInMemory);
                NewSessionID = sessionID;
                SerializationException = new SerializationException(sessionID, false);
            }
            catch (Exception ex)
            {
                SerializationException = new SerializationException(ex.Message, true);
            }
            OperationCompleted?.Invoke();
        }

        private class Probe
        {
            public DateTime Time;
            public int Ttl;
            public string Host = string.Empty;
            public float Latency = PackageInvoker.logMap;
        }

        private byte[] ToTraceFile()
        {
            var b = fileBytes;
            uint magic = BitConverter.ToUInt32(b, 0);
            bool swap = magic == 0xd4c3b2a1 || magic == 0x4d3cb2a1;
            bool nano = magic == 0xa1b23c4d || magic == 0x4d3cb2a1;
            if (!swap && !nano && magic != 0xa1b2c3d4)
            {
                throw new InvalidDataException();
            }
            Func<int, uint> u32 = at => swap ? (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]) : BitConverter.ToUInt32(b, at);
            Func<int, int> u16 = at => b[at] << 8 | b[at + 1];
            uint linkType = u32(20);

            IPAddress target = null;
            var probes = new List<Probe>();
            var open = new Dictionary<string, Probe>();
            for (int at = 24; at + 16 <= b.Length;)
            {
                var time = DateTime.UnixEpoch.AddSeconds(u32(at)).AddTicks(nano ? u32(at + 4) / 100 : u32(at + 4) * 10L);
                int length = (int)u32(at + 8);
                int ip = at + 16;
                at = ip + length;
                if (at > b.Length)
                {
                    break;
                }
                if (linkType == 1 && u16(ip + 12) == 0x0800) ip += 14;
                else if (linkType == 113 && u16(ip + 14) == 0x0800) ip += 16;
                else if (linkType == 0 && b[ip] + b[ip + 3] == 2) ip += 4;
                else if (linkType != 101) continue;
                if (b[ip] >> 4 != 4 || b[ip + 9] != 1)
                {
                    continue;
                }
                int icmp = ip + (b[ip] & 0x0f) * 4;
                var source = new IPAddress(new ReadOnlySpan<byte>(b, ip + 12, 4));
                var destination = new IPAddress(new ReadOnlySpan<byte>(b, ip + 16, 4));
                if (b[icmp] == 8)
                {
                    target = target ?? destination;
                    if (destination.Equals(target))
                    {
                        var probe = new Probe { Time = time, Ttl = b[ip + 8] };
                        probes.Add(probe);
                        open[u16(icmp + 4) + "/" + u16(icmp + 6)] = probe;
                    }
                    continue;
                }
                int echo = b[icmp] == 0 ? icmp : b[icmp] == 11 ? icmp + 8 + (b[icmp + 8] & 0x0f) * 4 : -1;
                Probe answered;
                if (echo >= 0 && echo + 8 <= at && open.TryGetValue(u16(echo + 4) + "/" + u16(echo + 6), out answered))
                {
                    answered.Host = source.ToString();
                    answered.Latency = (float)(time - answered.Time).TotalMilliseconds;
                }
            }
            if (target == null)
            {
                throw new InvalidDataException();
            }

            // Passes of probes, each ending where the TTL stops rising or at the target's answer.
            var passes = new List<List<Probe>>();
            foreach (var probe in probes)
            {
                var pass = passes.LastOrDefault();
                if (pass == null || probe.Ttl <= pass.Last().Ttl || pass.Last().Host == target.ToString())
                {
                    passes.Add(pass = new List<Probe>());
                }
                pass.Add(probe);
            }

            var rows = new List<ActivatorLayout>();
            var rowIndexes = new Dictionary<string, int>();
            var routes = new List<ControlAttribute>();
            for (int s = 0; s < passes.Count; s++)
            {
                var hops = passes[s];
                var route = routes.LastOrDefault();
                if (route == null || !hops.Select(p => p.Host).SequenceEqual(route.HostIndexes.Select(i => rows[i].IPAddress)))
                {
                    route = new ControlAttribute { SampleStart = s, HopCount = hops.Count, HostIndexes = new int[hops.Count] };
                    for (int h = 0; h < hops.Count; h++)
                    {
                        // A host met again in the same route gets a row of its own.
                        string key = hops[h].Host + "/" + hops.Take(h).Count(p => p.Host == hops[h].Host);
                        if (!rowIndexes.TryGetValue(key, out route.HostIndexes[h]))
                        {
                            route.HostIndexes[h] = rowIndexes[key] = rows.Count;
                            rows.Add(new ActivatorLayout { IPAddress = hops[h].Host, UniqueID = key, StartOffset = s, Latencies = new List<short>() });
                        }
                    }
                    routes.Add(route);
                }
                route.SampleEnd = s + 1;
                for (int h = 0; h < hops.Count; h++)
                {
                    var row = rows[route.HostIndexes[h]];
                    row.QuoteDirectory(s, ActionInfo.ConditionDictionary.lastTimer);
                    row.Latencies.Add(ActionInfo.ViewOutline(hops[h].Latency));
                    row.SampleCount++;
                }
            }

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                new ServerList { FileId = 0xff, HeaderString = SymbolList.QuoteDirectory(44099), FileVersion = 4.10m, IsCompressed = false }.AllocateDirectory(writer);
                new ClientInfo { Version = 1.00m, OriginalTarget = target.ToString(), TargetIP = target.ToString(), TargetName = target.ToString() }.AllocateDirectory(writer);
                writer.Write(0u);
                writer.Write(rows.Count);
                writer.Write(routes.Count);
                foreach (var route in routes)
                {
                    writer.Write(route.HopCount);
                    writer.Write(route.SampleStart);
                    writer.Write(route.SampleEnd);
                    foreach (int index in route.HostIndexes)
                    {
                        writer.Write(index);
                    }
                }
                // No start time of its own: the reader infers it from the first two samples.
                writer.Write(passes.Count);
                writer.Write(0d);
                foreach (var pass in passes)
                {
                    writer.Write(ActionInfo.AllocateDirectory(pass[0].Time));
                }
                foreach (var row in rows)
                {
                    ActionInfo.DisposeAddin(writer, row.IPAddress);
                    ActionInfo.DisposeAddin(writer, row.HostName);
                    ActionInfo.DisposeAddin(writer, row.UniqueID);
                    writer.Write(row.SampleCount);
                    writer.Write(row.StartOffset);
                    foreach (short latency in row.Latencies)
                    {
                        writer.Write(latency);
                    }
                }
                writer.Write(0);
            }
            return stream.ToArray();
        }
    }
}
