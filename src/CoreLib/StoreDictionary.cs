/*
 * Reads a binary trace file into instance fields and then merges the result into a document.
 * Import first calls Parse. Parse reads a header, may switch to a reader that decompresses deflate
 * data, and reads metadata that depends on the file version and an optional CRC. It then reads the
 * route, sample-time, host and comment sections in that order. Import checks the target address,
 * adds each file host to the document with its ID shifted by 2, and builds one sample set per
 * route and sample. Routes are deduplicated by hash code, and the sample sets and comments are
 * stored. Each import creates a new instance because the reader and lists are instance state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.ImportExport;
using Seldevel.Model;

namespace CoreLib
{
    public class StoreDictionary
    {
        /// <summary>
        /// Parse replaces this with a decompressing reader when the header marks the file
        /// compressed, and every Read helper reads through whichever reader is current.
        /// </summary>
        private BinaryReader _reader;

        private StoreDictionary() { }

        #region Properties

        private ServerList _header;
        public ServerList PptHeader
        {
            get => _header;
            private set => _header = value;
        }

        private ClientInfo _mdata;
        public ClientInfo PptMetadata
        {
            get => _mdata;
            set => _mdata = value;
        }

        private uint _crc;
        public uint PptCRC
        {
            get => _crc;
            set => _crc = value;
        }

        private int _hostCount;
        public int PptHostCount
        {
            get => _hostCount;
            set => _hostCount = value;
        }

        private int _routeCount;
        public int PptRouteCount
        {
            get => _routeCount;
            set => _routeCount = value;
        }

        private List<ControlAttribute> _routes;
        public List<ControlAttribute> PptRoutes
        {
            get => _routes;
            set => _routes = value;
        }

        private int _sampleCount;
        public int PptTotalSampleCount
        {
            get => _sampleCount;
            set => _sampleCount = value;
        }

        /// <summary>
        /// Holds one leading entry plus one entry per sample, so sample s sits at index s + 1.
        /// GetSampleTime and the comment import both rely on this offset.
        /// </summary>
        private List<DateTime> _sampleTimes;
        public List<DateTime> PptSampleTimes
        {
            get => _sampleTimes;
            set => _sampleTimes = value;
        }

        private List<ActivatorLayout> _hosts;
        public List<ActivatorLayout> PptHosts
        {
            get => _hosts;
            set => _hosts = value;
        }

        private int _commentCount;
        public int PptCommentCount
        {
            get => _commentCount;
            set => _commentCount = value;
        }

        private List<StreamOptions> _comments;
        public List<StreamOptions> PptComments
        {
            get => _comments;
            set => _comments = value;
        }


        #endregion

        #region Private

        /// <summary>
        /// Reads either one byte or a four-byte integer, depending on how the header's file version
        /// compares with 2.32, so PptHeader must be set before any call.
        /// </summary>
        private int ReadInt()
        {
            int val = 0;

            if (StubTree.QuoteDirectory(PptHeader.FileVersion, 2.32m)) val = Convert.ToInt32(_reader.ReadByte());
            else val = _reader.ReadInt32();

            return val;
        }

        /// <summary>
        /// Rejects negative counts with InvalidDataException before they size loops or allocations.
        /// Zero passes and yields an empty section.
        /// </summary>
        private static int RequireNonNegative(int value)
        {
            if (value < 0) throw new InvalidDataException();
            return value;
        }

        /// <summary>
        /// Reads HopCount indexes and checks that each lies in 0 to PptHostCount - 1, so later
        /// lookups into PptHosts stay in range. PptHostCount must therefore be read first.
        /// </summary>
        private void ReadHostIndexes(ControlAttribute setupOp)
        {
            setupOp.HostIndexes = Disk.QuoteDirectory(setupOp.HopCount);

            for (int i = 0; i < setupOp.HopCount; i++)
            {
                int index = _reader.ReadInt32();
                if (index < 0 || index >= PptHostCount) throw new InvalidDataException();
                setupOp.HostIndexes[i] = index;
            }
        }

        /// <summary>
        /// Each route is a hop count of version-dependent width, then a sample start, a sample end
        /// and the hop host indexes. SampleEnd is not checked here, and Parse may patch a last end
        /// of 0 afterwards.
        /// </summary>
        private void ReadRoutes()
        {
            PptRoutes = new List<ControlAttribute>();

            for (int i = 0; i < PptRouteCount; i++)
            {
                ControlAttribute ri = new ControlAttribute();
                ri.HopCount = RequireNonNegative(ReadInt());
                ri.SampleStart = RequireNonNegative(_reader.ReadInt32());
                ri.SampleEnd = _reader.ReadInt32();
                ReadHostIndexes(ri);
                PptRoutes.Add(ri);
            }
        }

        private void ReadHosts()
        {
            PptHosts = new List<ActivatorLayout>();
            int h;
            for (h = 0; h < PptHostCount; h++)
            {
                ActivatorLayout hi = new ActivatorLayout();
                hi.HostID = h;
                hi.IPAddress = ActionInfo.PublishAssembly(_reader);
                hi.HostName = ActionInfo.PublishAssembly(_reader);

                // The unique ID field is present only for versions that pass the comparison with
                // 4.00. Reading it otherwise would misalign every field that follows.
                if (XmlFileList.QuoteDirectory(PptHeader.FileVersion, 4.00m))
                    hi.UniqueID = ActionInfo.PublishAssembly(_reader);

                hi.SampleCount = RequireNonNegative(_reader.ReadInt32());
                hi.StartOffset = _reader.ReadInt32();

                // Guards the doubling below: 1073741824 samples would need 2147483648 bytes, which
                // is past int.MaxValue, so any count above 1073741823 is rejected.
                if (hi.SampleCount > int.MaxValue / 2) throw new InvalidDataException();
                int bytecount = hi.SampleCount * 2;
                byte[] raw = _reader.ReadBytes(bytecount);
                // ReadBytes returns fewer bytes at end of stream instead of throwing, so a short
                // read is turned into EndOfStreamException here.
                if (raw.Length != bytecount) throw new EndOfStreamException();
                short[] latencies = StreamInvoker.QuoteDirectory(hi.SampleCount);
                // Each latency takes two bytes, and BlockCopy reinterprets the raw bytes as shorts
                // in the machine's byte order.
                Buffer.BlockCopy(raw, 0, latencies, 0, bytecount);
                hi.Latencies = new List<short>(latencies);

                PptHosts.Add(hi);
            }
        }

        /// <summary>
        /// The comment count is read here rather than in Parse. Each comment is a string, a sample
        /// number and a host number, and neither number is range-checked here.
        /// </summary>
        private void ReadComments()
        {
            PptCommentCount = RequireNonNegative(_reader.ReadInt32());
            PptComments = new List<StreamOptions>();

            for (int c = 0; c < PptCommentCount; c++)
            {
                StreamOptions ci = new StreamOptions();
                ci.Comment = ActionInfo.PublishAssembly(_reader);
                ci.SampleNum = _reader.ReadInt32();
                ci.HostNum = _reader.ReadInt32();
                PptComments.Add(ci);
            }
        }

        #endregion

        #region Parsing

        private void Parse(Stream workerStream, string crcData)
        {
            _reader = new System.IO.BinaryReader(workerStream, Encoding.UTF8);

            string targetip, targetname;
            // The header supplies the file version that every later version check reads. It also
            // supplies the target address and name used when the file has no metadata block.
            PptHeader = ServerList.QuoteDirectory(_reader, out targetip, out targetname);

            if (PptHeader.IsCompressed)
            {
                // Skip the two bytes in front of the compressed data
                byte[] shouldBeZero = _reader.ReadBytes(2);
            }

            // DeflateStream starts decoding at the base stream's current position, so the two
            // bytes above must already be consumed. From here on, every read returns decompressed
            // data.
            if (PptHeader.IsCompressed)
                _reader = new BinaryReader(new System.IO.Compression.DeflateStream(_reader.BaseStream, CompressionMode.Decompress), Encoding.UTF8);

            if (XmlFileList.QuoteDirectory(PptHeader.FileVersion, 4.10m))
                PptMetadata = ClientInfo.QuoteDirectory(_reader);
            else
            {
                PptMetadata = new ClientInfo();
                PptMetadata.TargetIP = targetip;
                PptMetadata.TargetName = targetname;
            }

            // For versions passing the 4.01 comparison, an Int16 offset is read only if the 4.10
            // comparison also holds. Older files matching the other 4.01 comparison use the local
            // zone's base offset negated, so UTC+2 gives -120 minutes.
            if (XmlFileList.QuoteDirectory(PptHeader.FileVersion, 4.01m))
            {
                if (StubTree.QuoteDirectory(PptHeader.FileVersion, 4.10m))
                    PptMetadata.TimeOffset = _reader.ReadInt16();
            }
            else if (StubTree.QuoteDirectory(PptHeader.FileVersion, 4.01m))
                PptMetadata.TimeOffset = (int)Math.Round(System.TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes * -1);

            bool hasCRC = false;
            if (XmlFileList.QuoteDirectory(PptHeader.FileVersion, 4.01m))
            {
                PptCRC = _reader.ReadUInt32();
                hasCRC = true;
            }

            // Validation runs only when crcData is given. It fails when the file has no CRC, or
            // when a nonzero stored CRC differs from the checksum of crcData's UTF-8 bytes. A
            // stored CRC of zero always passes.
            if (!string.IsNullOrEmpty(crcData))
            {
                uint calculatedCRC = ActionContext.AllocateDirectory(Encoding.UTF8.GetBytes(crcData));
                if (!hasCRC || (PptCRC != 0 && calculatedCRC != PptCRC))
                    throw new Seldevel.ImportExport.CrcValidationFailedException(hasCRC);
            }


            // The host count is read before the routes because ReadHostIndexes checks every hop
            // index against it.
            PptHostCount = RequireNonNegative(_reader.ReadInt32());
            PptRouteCount = RequireNonNegative(_reader.ReadInt32());

            ReadRoutes();

            PptTotalSampleCount = RequireNonNegative(_reader.ReadInt32());

            // A last route whose end is 0 is stretched to the total, so with a total of 500 its
            // range becomes SampleStart to 500.
            if (PptRouteCount > 0 && PptRoutes[PptRouteCount - 1].SampleEnd == 0)
                PptRoutes[PptRouteCount - 1].SampleEnd = PptTotalSampleCount;

            PptSampleTimes = new List<DateTime>();
            // The first time slot comes from a stored double only for versions passing the 2.31
            // comparison. A zero double or an older version leaves DateTime.MinValue, which is
            // fixed up further down.
            if (XmlFileList.QuoteDirectory(PptHeader.FileVersion, 2.31m))
            {
                double firstSampleTick = _reader.ReadDouble();
                if (firstSampleTick == 0)
                    PptSampleTimes.Add(DateTime.MinValue);
                else
                    PptSampleTimes.Add(ActionInfo.QuoteDirectory(firstSampleTick, PptMetadata.TimeOffset));
            }
            else
                PptSampleTimes.Add(DateTime.MinValue);


            // After this loop the list has PptTotalSampleCount + 1 entries.
            for (int s = 0; s < PptTotalSampleCount; s++)
                PptSampleTimes.Add(ActionInfo.QuoteDirectory(_reader.ReadDouble(), PptMetadata.TimeOffset));

            ReadHosts();
            ReadComments();

            // When the hosts' furthest sample (SampleCount + StartOffset) equals the list count,
            // another leading slot is inserted. For example, 101 entries and a host with offset 1
            // and 100 samples gives 102 entries.
            if (hasCRC)
                if (PptHosts.Max(h => h.SampleCount + h.StartOffset) == PptSampleTimes.Count)
                    PptSampleTimes.Insert(0, DateTime.MinValue);

            // A first entry equal to MinValue is rebuilt from entries 1 and 2, and with three or
            // fewer entries it stays MinValue.
            if (PcitureSite.QuoteDirectory(PptSampleTimes[0], DateTime.MinValue))
            {
                if (PptSampleTimes.Count > 2)
                    PptSampleTimes[0] = IconLayout.QuoteDirectory(PptSampleTimes[1], AssistantTree.QuoteDirectory(PptSampleTimes[2], PptSampleTimes[1]));
            }

            // Disposing the reader also closes the stream it wraps, so the caller's stream is
            // closed once parsing ends.
            _reader.Dispose();
        }

        /// <summary>
        /// Null, or a match with either of the two strings compared through ProjectResolver, maps
        /// to IPAddress.None. Anything else goes to IPAddress.Parse, which throws FormatException
        /// on text it cannot parse.
        /// </summary>
        private IPAddress ParseIPAddress(string address)
        {
            if (address == null || ProjectResolver.QuoteDirectory(address, SymbolList.QuoteDirectory(3430)) || ProjectResolver.QuoteDirectory(address, "")) return IPAddress.None;
            return IPAddress.Parse(address);
        }

        /// <summary>
        /// Returns the slot after the sample, taking the leading entry into account, and derives
        /// the interval from that slot and the slot at sample. Past the end it assumes one-second
        /// spacing: with 5 entries, sample 4 gives the last time plus 1 s and sample 5 gives plus 2
        /// s.
        /// </summary>
        private DateTime GetSampleTime(int sample, out TimeSpan interval)
        {
            DateTime ret;

            int next = sample + 1;
            if (next < PptSampleTimes.Count)
            {
                ret = PptSampleTimes[sample + 1];
                interval = AssistantTree.QuoteDirectory(ret, PptSampleTimes[sample]);
            }
            else
            {
                // 1 sec = 1 sample
                interval = TimeSpan.FromSeconds(1);
                ret = PptSampleTimes.Last().AddSeconds(interval.TotalSeconds * (next - PptSampleTimes.Count + 1));
            }

            return ret;
        }

        #endregion

        #region Public

        /// <summary>
        /// Runs the import on a thread-pool task, and any exception it throws surfaces through the
        /// returned task.
        /// </summary>
        public static Task ChangeDomain(ComponentConverter document, Stream stream, Seldevel.Model.ProgressInfo progress, string crcData, int insertIndex = -1)
        {
            return Task.Run(() => { StoreDictionary.ClearAssistant(document, stream, progress, crcData, insertIndex); });
        }

        public static void ClearAssistant(ComponentConverter document, Stream stream, Seldevel.Model.ProgressInfo progress, string crcData, int insertIndex = -1)
        {
            StoreDictionary stds = new StoreDictionary();
            stds.Import(document, stream, progress, crcData, insertIndex);
        }

        private void Import(ComponentConverter document, Stream stream, Seldevel.Model.ProgressInfo progress, string crcData, int insertIndex = -1)
        {
            // Parse must run first: every later step reads what it fills in, and it has already
            // closed the stream.
            Parse(stream, crcData);

            IPAddress tip;
            // The target IP must parse, and if the document already has a target host with an
            // address, that address must equal it.
            if (!IPAddress.TryParse(PptMetadata.TargetIP, out tip))
            { throw new Exception(string.Format(SymbolList.QuoteDirectory(44934), PptMetadata.TargetIP)); }

            if (document.ClearAssistant?.IPAddress != null)
            { if (!document.ClearAssistant.IPAddress.Equals(tip)) { throw new Exception(SymbolList.QuoteDirectory(45011)); } }

            // Cancellation is checked before each host, at each progress report and before storing
            // each sample set, and surfaces as OperationCanceledException.
            CancellationToken token = progress.CancelTokenSource.Token;
            token.ThrowIfCancellationRequested();

            if (document == null) throw new Exception(SymbolList.QuoteDirectory(45145));
            if (document.ChangeDomain) throw new Exception(SymbolList.QuoteDirectory(45224));
            if (document.Entities == null) throw new Exception(SymbolList.QuoteDirectory(45366));

            SymbolEditor invalidHost = document.ClearAssistant;

            foreach (ActivatorLayout hi in PptHosts)
            {
                token.ThrowIfCancellationRequested();

                IPAddress ipa = ParseIPAddress(hi.IPAddress);

                bool isHostName;
                // A name that Uri.CheckHostName cannot classify and that fails the empty-string
                // comparison counts as a host name only if it matches one fixed string. Every
                // other name counts as a host name.
                if (Uri.CheckHostName(hi.HostName) == UriHostNameType.Unknown && !ProjectResolver.QuoteDirectory(hi.HostName, ""))
                    isHostName = ProjectResolver.QuoteDirectory(hi.HostName, SymbolList.QuoteDirectory(3397));
                else
                    isHostName = true;

                string host = isHostName ? hi.HostName : ConnectionAttribute.currentFilter;
                if (host == null) host = ipa.ToString();
                string display = isHostName ? ConnectionAttribute.currentFilter : hi.HostName;
                // IDs are shifted by 2, and route resolution below looks hosts up with the same hi
                // + 2.
                SymbolEditor standinHost = new SymbolEditor(hi.HostID + 2, host, ipa, display);
                document.Hosts.AddHostWithKnownID(standinHost);
            }

            // The earlier target host is kept only when it exists and its PublishAssembly check
            // with the target IP passes. Otherwise a host is fetched or added by target name and
            // IP.
            if (invalidHost == null || !invalidHost.PublishAssembly(tip))
                document.Hosts.SetTargetHost(document.Hosts.GetOrAddHost(document.RebuildConfig, PptMetadata.TargetName, tip, string.Empty, DirectoryFactory.currentFilter));
            else
                document.Hosts.SetTargetHost(invalidHost);

            TimeSpan duration = TimeSpan.Zero;

            float done = 0f;
            float total = 0f;

            float latestProgress = 0f;

            // Counts one unit per hop and sample, matching the nested loops below, so done/total
            // ends at 1. A route with 3 hops over samples 10 to 20 adds 30, and an empty range
            // adds nothing.
            foreach (ControlAttribute SampleSet_Data_Layout in PptRoutes)
            {
                int[] relayIndexes = SampleSet_Data_Layout.HostIndexes;
                for (int l = 0; l < (int)XmlFileService.QuoteDirectory(relayIndexes); l++)
                    for (int s = SampleSet_Data_Layout.SampleStart; s < SampleSet_Data_Layout.SampleEnd; s++)
                        total++;
            }

            Dictionary<int, SolutionConverter> newRelays = new Dictionary<int, SolutionConverter>();
            for (int r = 0; r < PptRoutes.Count; r++)
            {
                ControlAttribute SampleSet_Data_Layout = PptRoutes[r];
                // Holds one sample set per sample index for this route, shared by all its hops,
                // each of which fills its own position.
                ResourceDictionary<int, PackageService> SampleSets = new ResourceDictionary<int, PackageService>();

                SymbolEditor[] hosts = ConfigToken.QuoteDirectory((int)XmlFileService.QuoteDirectory(SampleSet_Data_Layout.HostIndexes));
                for (int h = 0; h < (int)XmlFileService.QuoteDirectory(SampleSet_Data_Layout.HostIndexes); h++)
                {
                    int hi = SampleSet_Data_Layout.HostIndexes[h];
                    ActivatorLayout host = PptHosts[hi];
                    // A hop whose address equals the target's resolves to the target host, and any
                    // other hop uses the shifted ID. A missing host aborts the import with the
                    // route index.
                    SymbolEditor SampleSet_Host = ParseIPAddress(host.IPAddress).Equals(document.Hosts.TargetHost.IPAddress) ? document.Hosts.TargetHost : document.Hosts.GetHostByHostID(hi + 2);
                    if (SampleSet_Host == null) throw new Exception(string.Format(SymbolList.QuoteDirectory(45461), ConfigEventArgs.QuoteDirectory(host.HostName, SymbolList.QuoteDirectory(269), host.IPAddress), r));

                    hosts[h] = SampleSet_Host;
                }

                SolutionConverter ri = new SolutionConverter(hosts);

                for (int h = 0; h < (int)XmlFileService.QuoteDirectory(SampleSet_Data_Layout.HostIndexes); h++)
                {
                    int hi = SampleSet_Data_Layout.HostIndexes[h];
                    ActivatorLayout host = PptHosts[hi];

                    for (int s = SampleSet_Data_Layout.SampleStart; s < SampleSet_Data_Layout.SampleEnd; s++)
                    {
                        ++done;

                        float fraction = done / total;
                        // Progress is reported, and cancellation checked, only when the fraction
                        // has grown by more than 0.01 since the last report.
                        if ((fraction - latestProgress) > 0.01f)
                        {
                            latestProgress = fraction;
                            progress.UpdateProgress(fraction * 100f, ConnectionAttribute.currentFilter);
                            token.ThrowIfCancellationRequested();
                        }

                        PackageService ss;
                        // The first hop to reach sample s creates its set, timed by GetSampleTime,
                        // and sample 0 is flagged as a trace start.
                        if (!SampleSets.TryGetValue(s, out ss))
                        {
                            ss = new PackageService(ri) { IsComplete = true };
                            ss.TraceDatime = GetSampleTime(s, out duration);
                            ss.TraceInterval = duration;

                            if (s == 0) ss.IsStartTrace = true;
                            SampleSets.Add(s, ss);
                        }

                        // Latencies are stored from the host's StartOffset: with offset 5, s = 7
                        // reads Latencies[2], while s = 3 gives -2 and keeps the default aqn.
                        int hli = s - host.StartOffset;
                        float latency = PackageInvoker.aqn;
                        if (hli >= 0 && host.Latencies.Count > hli) latency = ActionInfo.BuildCondition(host.Latencies[hli]);

                        // A latency equal to lastTimer marks the set as a trace start and is not
                        // recorded. Values equal to logMap, namesHeader or idToken are stored as
                        // aqn, at the 1-based hop position h + 1.
                        if (latency == PackageInvoker.lastTimer) ss.IsStartTrace = true;
                        else
                        {
                            if (latency == PackageInvoker.logMap || latency == PackageInvoker.namesHeader || latency == PackageInvoker.idToken)
                                latency = PackageInvoker.aqn;

                            ss.HostLatencies.SetRouteLength((ushort)(h + 1), latency);
                        }
                    }
                }

                // The relay is identical to an earlier relay, so we can use the earlier instance
                bool switchRelays;
                // Routes are matched on their hash code. A route equal to one seen earlier in this
                // file reuses that instance; any other route is offered to the document's route registry.
                if (newRelays.ContainsKey(ri.GetHashCode()))
                {
                    ri = newRelays[ri.GetHashCode()];
                    switchRelays = true;
                }
                else
                {
                    // RegisterForm returns the instance to use and sets switchRelays. The result
                    // is cached under its hash code so later routes in this file reuse it.
                    ri = document.Entities.Routes.RegisterForm(ri, out switchRelays);
                    newRelays[ri.GetHashCode()] = ri;
                }

                if (switchRelays)
                {
                    // Each set is pointed at the chosen route and stored by its time. A time clash
                    // raising ArgumentException is rethrown with that date and time in the
                    // message.
                    foreach (PackageService ss in SampleSets.RemoveNode)
                    {
                        token.ThrowIfCancellationRequested();
                        ss.QuoteDirectory = ri;
                        try
                        {
                            document.Entities.SampleSets[ss.TraceDatime] = ss;
                        }
                        catch (ArgumentException ae)
                        {
                            throw new Exception(string.Format(SymbolList.QuoteDirectory(45582), ss.TraceDatime.ToLocalTime().Date, Utils.ToolboxQueueDirectoryTable.ClearAssistant(ss.TraceDatime.ToLocalTime())), ae);
                        }
                    }
                }
                else
                {
                    // Otherwise the sets go to DeleteOptions. With an insertIndex below the
                    // sample-set count, BuildSelection gets 0 and Count - insertIndex, so 50 sets
                    // and index 20 gives 30. An index of -1 skips this step.
                    document.Entities.SampleSets.DeleteOptions(SampleSets.RemoveNode);
                    if (insertIndex != -1)
                    {
                        if (insertIndex < document.Entities.SampleSets.Count)
                            document.Entities.SampleSets.BuildSelection(0, document.Entities.SampleSets.Count - insertIndex);
                    }

                }
            }

            foreach (StreamOptions c in PptComments)
            {
                // A comment's sample number maps to index SampleNum + 1 because of the leading
                // entry, and numbers falling outside the list, such as -2, are dropped.
                if ((c.SampleNum + 1) >= 0 && (c.SampleNum + 1) < PptSampleTimes.Count)
                {
                    DateTime timestamp = PptSampleTimes[c.SampleNum + 1];
                    string comment = c.Comment;
                    document.Entities.Comments.ClearAssistant(timestamp, comment);
                }
            }
        }

        #endregion
    }

}
