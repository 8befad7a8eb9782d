using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CoreLib;
using Seldevel.Commands;
using Seldevel.Controller;
using Seldevel.ImportExport;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.NetUtil;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Trace files out and in (writer ConnectionProvider, reader StoreDictionary, the format types),
    /// the importers, CSV and the export's licence check. A trace of 127.0.0.1 is built in memory:
    /// hop 1 is 127.0.0.2, hop 2 the target; nothing is sent.
    /// </summary>
    public class FileTests
    {
        static readonly DateTime Start = new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc);

        static ComponentConverter NewDocument()
        {
            return new ComponentConverter(null, null, null, CollectorMode.Local, null, 0);
        }

        static ComponentConverter TraceOfLoopback(int sampleCount)
        {
            var document = NewDocument();
            var target = new SymbolEditor(1, "localhost", IPAddress.Loopback, string.Empty);
            var hop = new SymbolEditor(2, string.Empty, IPAddress.Parse("127.0.0.2"), string.Empty);
            document.Hosts.SetTargetHost(target);
            document.Hosts.AddHostWithKnownID(hop);
            var route = new SolutionConverter(new[] { hop, target });
            document.Entities.Routes.TestDeployment(route);
            for (int i = 0; i < sampleCount; i++)
            {
                var sample = new PackageService(i == 0, Start.AddSeconds(i), TimeSpan.FromSeconds(1), route);
                sample.HostLatencies.SetRouteLength(1, 1f + i);
                sample.HostLatencies.SetRouteLength(2, 2f + i);
                sample.IsComplete = true;
                document.Entities.SampleSets.Add(sample.TraceDatime, sample);
            }
            return document;
        }

        static byte[] Save(ComponentConverter document, string password = null)
        {
            using (var stream = new MemoryStream())
            {
                ConnectionProvider.QuoteDirectory(document, stream, password, GroupQueue.currentFilter, "os", "build", -1).GetAwaiter().GetResult();
                return stream.ToArray();
            }
        }

        static ComponentConverter Load(byte[] file, string crcData = null, List<float> progress = null)
        {
            var document = NewDocument();
            var progressInfo = new ProgressInfo(null);
            progressInfo.ProgressChanged += args => progress?.Add(args.ProgressPercent);
            StoreDictionary.ClearAssistant(document, new MemoryStream(file), progressInfo, crcData);
            return document;
        }

        static string[] HostAddresses(ComponentConverter document)
        {
            return document.Hosts.GetHosts().Where(h => h.HostID > 0).Select(h => h.IPAddress.ToString()).Distinct().OrderBy(a => a).ToArray();
        }

        [Fact]
        public void SavedTraceReadsBackWithItsHostsAndSamples()
        {
            var original = TraceOfLoopback(5);
            var progress = new List<float>();

            var copy = Load(Save(original), null, progress);

            Assert.Equal(original.Entities.SampleSets.Count, copy.Entities.SampleSets.Count);
            Assert.Equal(IPAddress.Loopback, copy.Hosts.TargetHost.IPAddress);
            Assert.Equal(HostAddresses(original), HostAddresses(copy));
            Assert.Equal(original.Entities.SampleSets.InsertDisk, copy.Entities.SampleSets.InsertDisk);
            Assert.NotEmpty(progress);
            // The loaded route counts each sample set that uses it, as the original's does.
            Assert.Equal(5, copy.Entities.SampleSets.RemoveNode[0].QuoteDirectory.Popularity);
        }

        [Fact]
        public void FlippedByteInTheStoredChecksumIsRefusedWithTheCrcError()
        {
            var file = Save(TraceOfLoopback(3), "secret");
            Load(file, "secret");
            Assert.Throws<CrcValidationFailedException>(() => Load(file, "other"));

            // The checksum lies in the compressed part, after the metadata: inflate, flip, deflate.
            var reader = new BinaryReader(new MemoryStream(file));
            ServerList.QuoteDirectory(reader, out _, out _);
            int headerLength = (int)reader.BaseStream.Position + 2;
            var body = new MemoryStream();
            using (var inflate = new DeflateStream(new MemoryStream(file, headerLength, file.Length - headerLength), CompressionMode.Decompress))
            {
                inflate.CopyTo(body);
            }
            var plain = body.ToArray();
            var bodyReader = new BinaryReader(new MemoryStream(plain));
            ClientInfo.QuoteDirectory(bodyReader);
            plain[bodyReader.BaseStream.Position] ^= 0x01;
            var damaged = new MemoryStream();
            damaged.Write(file, 0, headerLength);
            using (var deflate = new DeflateStream(damaged, CompressionMode.Compress, true))
            {
                deflate.Write(plain, 0, plain.Length);
            }

            var error = Assert.Throws<CrcValidationFailedException>(() => Load(damaged.ToArray(), "secret"));
            Assert.True(error.HasCrc);
        }

        /// <summary>
        /// A version 4.00 file: target in the header, no metadata block, no time offset, no
        /// checksum, so a check asked for refuses it.
        /// </summary>
        [Fact]
        public void OlderFileVersionTakesTheTargetFromTheHeaderAndHasNoChecksum()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                new ServerList { FileId = 0xff, HeaderString = SymbolList.QuoteDirectory(44099), FileVersion = 4.00m, IsCompressed = false }.AllocateDirectory(writer);
                ActionInfo.DisposeAddin(writer, "127.0.0.1");
                ActionInfo.DisposeAddin(writer, "localhost");
                writer.Write(1);
                writer.Write(1);
                writer.Write(1);
                writer.Write(0);
                writer.Write(3);
                writer.Write(0);
                writer.Write(3);
                writer.Write(ActionInfo.AllocateDirectory(Start.AddSeconds(-1)));
                for (int s = 0; s < 3; s++)
                {
                    writer.Write(ActionInfo.AllocateDirectory(Start.AddSeconds(s)));
                }
                ActionInfo.DisposeAddin(writer, "127.0.0.1");
                ActionInfo.DisposeAddin(writer, "localhost");
                ActionInfo.DisposeAddin(writer, "row");
                writer.Write(3);
                writer.Write(0);
                for (int s = 0; s < 3; s++)
                {
                    writer.Write(ActionInfo.ViewOutline(5f));
                }
                writer.Write(0);
            }
            var file = stream.ToArray();

            var document = Load(file);
            Assert.Equal(IPAddress.Loopback, document.Hosts.TargetHost.IPAddress);
            Assert.Equal(3, document.Entities.SampleSets.Count);
            Assert.Equal(Start, document.Entities.SampleSets.InsertDisk[0]);

            Assert.False(Assert.Throws<CrcValidationFailedException>(() => Load(file, "secret")).HasCrc);
        }

        [Fact]
        public void CsvLongLayoutHasARowPerSampleAndHop()
        {
            var csv = TraceOfLoopback(4).GetCsvString(false, "u", -1, -1);
            var rows = csv.Split(Environment.NewLine);
            Assert.Equal(4 * 2, rows.Length);
            Assert.All(rows, row => Assert.Equal(5, row.Split(SymbolList.QuoteDirectory(179)).Length));
            Assert.StartsWith(Start.ToString("u"), rows[0]);
        }

        [Fact]
        public void CsvWideLayoutHasAHostRowThenARowPerSample()
        {
            var csv = TraceOfLoopback(4).GetCsvString(true, "u", -1, -1);
            var rows = csv.Split(Environment.NewLine);
            Assert.Equal(1 + 4, rows.Length);
            Assert.All(rows, row => Assert.Equal(1 + 2, row.Split(SymbolList.QuoteDirectory(179)).Length));
        }

        [Fact]
        public void CsvToAStreamKeepsTheRange()
        {
            var document = TraceOfLoopback(4);
            var stream = new MemoryStream();
            document.ProcessCommand(stream, false, "u", new WindowEventArgs { Start = Start.Ticks, End = Start.AddSeconds(1).Ticks });
            var rows = Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF').Split(Environment.NewLine);
            Assert.Equal(2 * 2, rows.Length);
        }

        class FreeLicense : ILicense
        {
            public string ID => "free";
            public LicenseStatusMode EffectiveMode => LicenseStatusMode.Free;
            public EntitlementSource Source => default;
            public Seldevel.ExceptionManagement.ExceptionBundle ExceptionBundle => null;
            public bool CloudConnectEnabled => false;
            public bool IsFreeMode() => true;
            public bool IsProMode() => false;
        }

        [Fact]
        public void ExportUnderAFreeLicenceKeepsAtMostTheSamplesItHolds()
        {
            Assert.Equal(1000, new ExportDataParams(null, default, default, -1, new FreeLicense()).MaxSampleCount);
            Assert.Equal(1000, new ExportDataParams(null, default, default, 10000, new FreeLicense()).MaxSampleCount);
            Assert.Equal(10, new ExportDataParams(null, default, default, 10, new FreeLicense()).MaxSampleCount);
            Assert.Equal(-1, new ExportDataParams(null, default, default, -1, null).MaxSampleCount);
        }

        [Fact]
        public void LatencyMarkersKeepTheirMeaningInTheFile()
        {
            foreach (var marker in new[] { PackageInvoker.aqn, PackageInvoker.logMap, PackageInvoker.idToken, PackageInvoker.lastTimer, PackageInvoker.namesHeader })
            {
                Assert.Equal(marker, ActionInfo.BuildCondition(ActionInfo.ViewOutline(marker)));
            }
            Assert.Equal(12f, ActionInfo.BuildCondition(ActionInfo.ViewOutline(12.2f)));
            Assert.Equal(PackageInvoker.aqn, ActionInfo.BuildCondition(ActionInfo.ConditionDictionary.lastTimer));
        }

        /// <summary>
        /// A raw-IP pcap of two passes to 127.0.0.1: TTL 1 answered by 127.0.0.2 (time exceeded),
        /// TTL 2 by the target (echo reply).
        /// </summary>
        static byte[] Capture()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(0xa1b2c3d4u);
            writer.Write((short)2);
            writer.Write((short)4);
            writer.Write(0);
            writer.Write(0);
            writer.Write(65535);
            writer.Write(101);
            int seconds = 1800000000;
            Action<int, byte[]> record = (micro, packet) =>
            {
                writer.Write(seconds);
                writer.Write(micro);
                writer.Write(packet.Length);
                writer.Write(packet.Length);
                writer.Write(packet);
            };
            Func<byte, string, string, byte[], byte[]> ip = (ttl, source, destination, payload) =>
            {
                var header = new byte[20];
                header[0] = 0x45;
                header[8] = ttl;
                header[9] = 1;
                IPAddress.Parse(source).GetAddressBytes().CopyTo(header, 12);
                IPAddress.Parse(destination).GetAddressBytes().CopyTo(header, 16);
                return header.Concat(payload).ToArray();
            };
            Func<byte, int, byte[]> echo = (type, sequence) => new byte[] { type, 0, 0, 0, 0, 7, 0, (byte)sequence };
            for (int pass = 0; pass < 2; pass++)
            {
                seconds += 1;
                var first = ip(1, "127.0.0.1", "127.0.0.1", echo(8, pass * 2));
                record(0, first);
                record(0, ip(2, "127.0.0.1", "127.0.0.1", echo(8, pass * 2 + 1)));
                record(300, ip(64, "127.0.0.2", "127.0.0.1", new byte[] { 11, 0, 0, 0, 0, 0, 0, 0 }.Concat(first.Take(28)).ToArray()));
                record(500, ip(64, "127.0.0.1", "127.0.0.1", echo(0, pass * 2 + 1)));
            }
            return stream.ToArray();
        }

        [Fact]
        public void CaptureIsHandedToThePcapReaderWhichReadsIt()
        {
            var capture = Capture();
            var pcap = new PCapParser(capture, null, null);
            var outline = new OutlineDeserializer(capture, null, null, null, -1, string.Empty);
            outline.OperationCompleted += pcap.currentFilter;
            bool completed = false;
            pcap.OperationCompleted += () => completed = true;

            Assert.Equal(SerializationReturnCode.ReadPCAP, outline.Invoke(default).GetAwaiter().GetResult());
            Assert.True(completed);
            Assert.False(pcap.SerializationException.Failed, pcap.SerializationException.Message);
            Assert.NotNull(pcap.NewSessionID);
        }

        [Fact]
        public void TraceFileIsReadByTheFirstReaderWithProgress()
        {
            var outline = new OutlineDeserializer(Save(TraceOfLoopback(5)), null, null, null, -1, string.Empty);
            var progress = new List<float>();
            outline.ProgressUpdate += (percent, _) => progress.Add(percent);

            Assert.Equal(SerializationReturnCode.ReadSnapshot, outline.Invoke(default).GetAwaiter().GetResult());
            Assert.False(outline.DynamicContext.Failed, outline.DynamicContext.Message);
            Assert.NotEmpty(progress);
        }

        /// <summary>
        /// Drives the start (Program.Start and Run) in a new data folder; returns its output lines.
        /// </summary>
        static string[] RunStart(Action<Seldevel.Program, string, StringWriter> script)
        {
            string folder = Path.Combine(Path.GetTempPath(), "file-tests-" + Guid.NewGuid().ToString("N"));
            var output = new StringWriter();
            using (var program = Seldevel.Program.Start(folder, output).Result)
            {
                script(program, folder, output);
            }
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
            return output.ToString().Split('\n').Select(l => l.Trim()).ToArray();
        }

        [Fact]
        public void TraceSavedFromTheStartLoadsInMemoryOrStoredAndADamagedOneIsRefused()
        {
            int count = 0;
            string[] saved = null, loaded = null, capture = null;
            // Hop and name of the hosts lines, hop, name and counts of the stats lines, the comments' text.
            Func<string, string> shown = line => Regex.Replace(line, "^\\d{4}-\\S+ \\S+ |(?<=^\\d+) \\d+(?= )| avg=.*(?= sent)", "");
            Func<Seldevel.Program, StringWriter, string, string[]> view = (program, output, id) =>
            {
                int from = output.ToString().Length;
                foreach (string command in new[] { "hosts ", "stats ", "comments " })
                    program.Run(command + id);
                return output.ToString().Substring(from).Split('\n').Select(l => shown(l.Trim())).ToArray();
            };
            Func<StringWriter, string> lastID = output => output.ToString().Trim().Split('\n').Last().Split(' ')[0];
            var lines = RunStart((program, folder, output) =>
            {
                string file = Path.Combine(folder, "trace");
                program.Run("trace 127.0.0.1 1");
                string id = output.ToString().Trim();
                program.Run($"comment {id} a note");
                System.Threading.Thread.Sleep(3000);
                program.Run("pause " + id);
                program.Run($"save {id} {file}");
                count = int.Parse(output.ToString().Trim().Split('=').Last());
                saved = view(program, output, id);
                program.Run("load " + file);
                loaded = view(program, output, lastID(output));
                program.Run($"load {file} store");
                File.WriteAllBytes(file + ".pcap", Capture());
                program.Run($"load {file}.pcap");
                capture = view(program, output, lastID(output));
                var bytes = File.ReadAllBytes(file);
                bytes[1] ^= 0x01;
                File.WriteAllBytes(file, bytes);
                program.Run("load " + file);
            });
            Assert.Contains("progress 100%", lines);
            Assert.True(count > 1);
            Assert.Equal(2, lines.Count(l => l.StartsWith("ICollector/") && l.EndsWith(" samples=" + count)));
            Assert.Contains("a note", saved);
            Assert.Equal(saved, loaded);
            Assert.Equal(new[] { "1 127.0.0.2", "2 127.0.0.1", "1 127.0.0.2 sent=2 lost=0", "2 127.0.0.1 sent=2 lost=0", "" }, capture);
            Assert.Contains("SerializeInvalidPP2Format", lines);
        }

        [Fact]
        public void WorkspaceZipOfTraceFilesImportsAsANewSquad()
        {
            var lines = RunStart((program, folder, output) =>
            {
                string zip = Path.Combine(folder, "workspace.zip");
                using (var archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
                {
                    using (var json = new StreamWriter(archive.CreateEntry(SymbolList.QuoteDirectory(4428)).Open()))
                        json.Write("{\"SquadDescription\":\"loopback\"}");
                    using (var trace = archive.CreateEntry("trace.pp2").Open())
                        trace.Write(Save(TraceOfLoopback(3)));
                }
                program.Run("workspace " + zip);
            });
            Assert.Contains(lines, l => Guid.TryParse(l.Split(' ')[0], out _) && l.Contains(" loopback files="));
        }
    }
}
