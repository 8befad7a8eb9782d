/*
 * Writes a document's samples, hosts and comments to a binary stream: first a header, then a
 * deflate-compressed body holding client details, a password hash, hop descriptors, timestamps,
 * per-host latency series and comments. All of the work runs in the private constructor.
 * CreateHeader and CreateClientInfo build the fixed parts, and CollectSamples picks the samples,
 * drives CollectTimeline (which calls AddHosts and AddLatencies) and then CollectComments, all
 * before anything is written. The public QuoteDirectory runs that constructor on a pool thread
 * while holding a lock on document.Entities. The timeline methods share the hosts list and a
 * key-to-index dictionary, so the positions they assign must agree for the written arrays to line
 * up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Seldevel.Model;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

namespace CoreLib
{
    public class ConnectionProvider
    {
        ServerList fileHeader;
        ClientInfo clientInfo;
        UInt32 passwordHash;
        /// <summary>
        /// One entry per run of consecutive samples that share the same hop set, giving that run's
        /// sample range and the host index of each hop.
        /// </summary>
        List<ControlAttribute> descriptors;
        double[] timestamps;
        /// <summary>
        /// Per-host latency series; a position in this list is the host index stored in descriptors
        /// and in the key dictionary.
        /// </summary>
        List<ActivatorLayout> hosts;
        List<StreamOptions> comments;

        /// <summary>
        /// Collects everything first and only then writes, so a failure while collecting (for
        /// example, no samples) throws before any byte reaches the stream.
        /// </summary>
        private ConnectionProvider(ComponentConverter document, Stream stream, string password, GroupQueue platform, string os, string build, int maxSamples, WindowEventArgs range = null)
        {
            // An empty or null password is stored as hash 0.
            this.passwordHash = (string.IsNullOrEmpty(password)) ? 0 : ActionContext.AllocateDirectory(Encoding.UTF8.GetBytes(password));

            CreateHeader(document.Entities);
            CreateClientInfo(document.Entities, document.Hosts, platform, os, build);
            CollectSamples(document, maxSamples, range);

            // leaveOpen is true, so disposing this writer later leaves the caller's stream open
            // for the compressed body.
            var fieldOfViewFilesWriter = new BinaryWriter(stream, Encoding.UTF8, true);
            this.fileHeader.AllocateDirectory(fieldOfViewFilesWriter);

            var compressedStream = ActionList.currentFilter;
            // IsCompressed is set true in CreateHeader, so the body after the header goes through
            // the DeflateStream.
            if (this.fileHeader.IsCompressed == true)
            {
                var headerWriter = fieldOfViewFilesWriter;
                // DeflateStream emits raw deflate data, so the two header bytes are written
                // uncompressed before it is created.
                var zlibHeader = BuilderProvider.QuoteDirectory(2);
                zlibHeader[0] = 0x78;
                zlibHeader[1] = 0x9C;
                headerWriter.Write(zlibHeader);
                fieldOfViewFilesWriter.Flush();
                // The plain writer is flushed and disposed before the DeflateStream takes over, so
                // the header bytes come before the compressed data.
                fieldOfViewFilesWriter.Dispose();

                compressedStream = new DeflateStream(stream, CompressionMode.Compress, true);
                fieldOfViewFilesWriter = new BinaryWriter(compressedStream, Encoding.UTF8, true);
            }

            clientInfo.AllocateDirectory(fieldOfViewFilesWriter);

            fieldOfViewFilesWriter.Write(this.passwordHash);

            fieldOfViewFilesWriter.Write(this.hosts.Count);

            fieldOfViewFilesWriter.Write(this.descriptors.Count);
            // Each descriptor is written as hop count, start and end sample positions, then its
            // host indexes as raw ints.
            foreach (ControlAttribute descriptor in this.descriptors)
            {
                fieldOfViewFilesWriter.Write(descriptor.HopCount);
                fieldOfViewFilesWriter.Write(descriptor.SampleStart);
                fieldOfViewFilesWriter.Write(descriptor.SampleEnd);
                // Four bytes per int; HostIndexes is created with exactly HopCount entries in
                // CollectTimeline, so the copy covers the whole array.
                byte[] bytes = BuilderProvider.QuoteDirectory(descriptor.HopCount * 4);
                System.Buffer.BlockCopy(descriptor.HostIndexes.ToArray(), 0, bytes, 0, bytes.Length);
                fieldOfViewFilesWriter.Write(bytes);
            }

            // The written count is one less than the number of timestamps, but all of them follow
            // as 8-byte doubles.
            fieldOfViewFilesWriter.Write(this.timestamps.Length - 1);
            byte[] buffer = BuilderProvider.QuoteDirectory(this.timestamps.Length * 8);
            System.Buffer.BlockCopy(this.timestamps, 0, buffer, 0, buffer.Length);
            fieldOfViewFilesWriter.Write(buffer);

            foreach (ActivatorLayout sample in this.hosts)
            {
                ActionInfo.DisposeAddin(fieldOfViewFilesWriter, sample.IPAddress);
                ActionInfo.DisposeAddin(fieldOfViewFilesWriter, sample.HostName);
                ActionInfo.DisposeAddin(fieldOfViewFilesWriter, sample.UniqueID);
                fieldOfViewFilesWriter.Write(sample.SampleCount);
                fieldOfViewFilesWriter.Write(sample.StartOffset);
                // Copies SampleCount Int16 values at two bytes each; BlockCopy throws if Latencies
                // holds fewer than SampleCount entries.
                byte[] buffer2 = BuilderProvider.QuoteDirectory(sample.SampleCount * 2);
                System.Buffer.BlockCopy(sample.Latencies.ToArray(), 0, buffer2, 0, buffer2.Length);
                fieldOfViewFilesWriter.Write(buffer2);
            }

            fieldOfViewFilesWriter.Write(this.comments.Count);
            foreach (StreamOptions option in this.comments)
            {
                ActionInfo.DisposeAddin(fieldOfViewFilesWriter, option.Comment);
                fieldOfViewFilesWriter.Write(option.SampleNum);
                fieldOfViewFilesWriter.Write(option.HostNum);
            }

            fieldOfViewFilesWriter.Flush();
            // Disposing the writer does not close the DeflateStream, because it was created with
            // leaveOpen.
            fieldOfViewFilesWriter.Dispose();

            // Disposing the DeflateStream writes out its remaining compressed data; it was opened
            // with leaveOpen, so the caller's stream stays open.
            if (compressedStream != null)
            {
                compressedStream.Dispose();
            }
        }

        /// <summary>
        /// The constructed object is discarded, because the constructor has already written
        /// everything. Exceptions from collecting or writing surface through the returned Task.
        /// </summary>
        public static Task QuoteDirectory(ComponentConverter document, Stream stream, string password, GroupQueue platform, string os, string build, int maxSamples, WindowEventArgs range = null)
        {
            return Task.Run(() =>
            {
                // Holds the lock on document.Entities for the whole collect-and-write pass, so
                // other code locking the same object cannot run alongside it.
                lock (document.Entities)
                {
                    new ConnectionProvider(document, stream, password, platform, os, build, maxSamples, range);
                }
            });
        }

        private void CreateHeader(MenuItemService entities)
        {
            // Fixed header values; IsCompressed here decides whether the constructor deflates the
            // body.
            this.fileHeader = new ServerList()
            {
                FileId = 0xff,
                HeaderString = SymbolList.QuoteDirectory(44099),
                FileVersion = 4.10m,
                IsCompressed = true
            };
        }

        private void CreateClientInfo(MenuItemService entities, Hosts hostList, GroupQueue platform, string os, string build)
        {
            var now = DateTime.Now;
            this.clientInfo = new ClientInfo();
            this.clientInfo.Version = 1.00m;
            this.clientInfo.Platform = platform;
            this.clientInfo.OS = os;
            this.clientInfo.Build = build;
            this.clientInfo.OriginalTarget = hostList.TargetHost.AliasName;
            this.clientInfo.TargetIP = hostList.TargetHost.IPAddress.ToString();
            this.clientInfo.TargetName = hostList.TargetHost.HostName;

            // TimeZone comes from the standard offset (BaseUtcOffset), while TimeOffset below uses
            // GetUtcOffset(now), which includes daylight saving. For example, base +1 h during
            // summer time gives TimeOffset 120.
            this.clientInfo.TimeZone = MemoryResolver.QuoteDirectory(SymbolList.QuoteDirectory(44429), TimeZoneInfo.Local.BaseUtcOffset.TotalHours.ToString().Replace(SymbolList.QuoteDirectory(717), SymbolList.QuoteDirectory(3373)));
            this.clientInfo.TimeOffset = (short)TimeZoneInfo.Local.GetUtcOffset(now).TotalMinutes;
            this.clientInfo.TimeOfSave = ActionInfo.AllocateDirectory(DateTime.UtcNow);
        }

        /// <summary>
        /// Returns the address text, unless the same predicate used in AddHosts to blank HostName
        /// is true, in which case it returns a fixed string.
        /// </summary>
        private String FormatIPAddress(System.Net.IPAddress address)
        {
            if (!Utils.SolutionSerializerDirectoryTable.QuoteDirectory(address))
            {
                return address.ToString();
            }
            return SymbolList.QuoteDirectory(3430);
        }

        private void CollectSamples(ComponentConverter document, int maxSamples, WindowEventArgs range = null)
        {
            this.comments = new List<StreamOptions>();
            this.hosts = new List<ActivatorLayout>();
            this.descriptors = new List<ControlAttribute>();

            IEnumerable<PackageService> samples;
            // Only this branch passes range to FindMemory and then trims the result; the other
            // branch passes only maxSamples.
            if (ReferenceInfo.QuoteDirectory(range, BitmapScope.currentFilter))
            {
                samples = document.FindMemory(range, maxSamples);
                if (maxSamples > 0)
                {
                    //reduce sample count to the requested max
                    if (samples.Count() > maxSamples)
                    {
                        // Keeps the last maxSamples items. For example, 150 samples with a maximum
                        // of 100 skips the first 50.
                        samples = samples.Skip(samples.Count() - maxSamples);
                    }
                }
            }
            else
            {
                samples = document.FindMemory(maxSamples);
            }

            // An empty selection stops the export with MemoryInvoker before any timestamp array is
            // made.
            if (samples.Count() == 0)
            {
                throw new MemoryInvoker(SymbolList.QuoteDirectory(44436));
            }

            // Reserves a timestamp slot per sample plus an extra slot for each start-trace sample,
            // because CollectTimeline writes two timestamps for those.
            var sampleCount = samples.Count() + samples.Count(p => p.IsStartTrace == true);

            // CollectTimeline also writes an extra timestamp for the first sample when it is not a
            // start trace. For example, 10 samples with 2 start traces and a non-start first
            // sample gives 13 slots.
            if (samples.First().IsStartTrace == false)
            {
                sampleCount++;
            }

            this.timestamps = ResourceConverter.QuoteDirectory(sampleCount);

            CollectTimeline(document, samples);

            CollectComments(document);
        }

        private void CollectComments(ComponentConverter document)
        {
            foreach (var comment in document.Entities.Comments.TestDeployment(p => !p.Deleted))
            {
                var option = new StreamOptions();

                // A negative result is turned into an index by bitwise complement, so -4 becomes
                // 3.
                int sampleIndex = document.Entities.SampleSets.ClearDomain(comment.Date);
                if (sampleIndex < 0)
                {
                    sampleIndex = ~sampleIndex;
                }

                option.SampleNum = sampleIndex;
                option.Comment = comment.Contents;
                this.comments.Add(option);
            }
        }

        private void CollectTimeline(ComponentConverter document, IEnumerable<PackageService> samples)
        {
            // Maps each host-occurrence key to its position in this.hosts; AddHosts fills it and
            // AddLatencies reads it, so both must build the same keys.
            var caps = new Dictionary<string, int>(document.Hosts.Count);

            PackageService sample = null;
            ControlAttribute descriptor = null;

            int index = 0;
            int timeIndex = 0;
            foreach (PackageService logThreadInfo in samples)
            {
                // Incomplete samples are skipped entirely: they get no timestamp, sample position
                // or latency.
                if (logThreadInfo.IsComplete)
                {
                    // A new descriptor starts whenever the hop set differs from the previous
                    // complete sample's, and hosts first seen in it are registered from the
                    // current position.
                    if (sample == null || logThreadInfo.QuoteDirectory != sample.QuoteDirectory)
                    {
                        var packetListSize = logThreadInfo.QuoteDirectory.Hosts.LastHopNumber;
                        descriptor = new ControlAttribute()
                        {
                            SampleStart = index,
                            HopCount = logThreadInfo.QuoteDirectory.Hosts.LastHopNumber,
                            HostIndexes = new int[packetListSize]
                        };
                        this.descriptors.Add(descriptor);
                        AddHosts(document, logThreadInfo, index, caps, document.Entities, descriptor, packetListSize);
                    }

                    // Start traces, and the first sample, get an extra timestamp before their own.
                    // After position 0, that extra slot also takes a sample position, leaving a
                    // gap that AddLatencies fills.
                    if (logThreadInfo.IsStartTrace || timeIndex == 0)
                    {
                        this.timestamps[timeIndex] = ActionInfo.AllocateDirectory(IconLayout.QuoteDirectory(logThreadInfo.TraceDatime, logThreadInfo.TraceInterval));
                        timeIndex++;

                        if (index != 0)
                        {
                            index++;
                        }
                    }

                    // End is exclusive: the sample about to be added occupies position index, and
                    // index is raised just below.
                    descriptor.SampleEnd = index + 1;

                    this.timestamps[timeIndex] = ActionInfo.AllocateDirectory(logThreadInfo.TraceDatime);
                    timeIndex++;

                    // After this, index counts positions used. For example, a first non-start
                    // sample writes timestamps 0 and 1 and leaves index 1; a following start trace
                    // moves index to 2 for the gap, then to 3.
                    index++;
                    AddLatencies(logThreadInfo, index, caps, document.Entities, document.Hosts);

                    sample = logThreadInfo;
                }
            }
        }

        /// <summary>
        /// Gives every hop 1..hopCount a host index in descriptor.HostIndexes, and creates a host
        /// record for each key not yet in hostIndexes.
        /// </summary>
        private void AddHosts(ComponentConverter document, PackageService sample, int startIndex, Dictionary<string, int> hostIndexes, MenuItemService entities, ControlAttribute descriptor, ushort hopCount)
        {
            // Counts how often each host has appeared in this hop set, so a host seen at two hops
            // becomes two separate records (occurrences 1 and 2).
            var capIds = new Dictionary<SymbolEditor, int>();

            for (int capIndex = 0; capIndex < hopCount; capIndex++)
            {
                string capUniqueId = string.Empty;

                SymbolEditor packetCapHost;
                // A hop with no host is mapped to document.Hosts.EmptyHost, so every hop position
                // still gets an index.
                if (!sample.QuoteDirectory.Hosts.TryGetHost((ushort)(capIndex + 1), out packetCapHost))
                {
                    packetCapHost = document.Hosts.EmptyHost;
                }

                int currentDuplicateCapId = 0;
                if (capIds.TryGetValue(packetCapHost, out currentDuplicateCapId))
                {
                    currentDuplicateCapId++;
                }
                else
                {
                    currentDuplicateCapId = 1;
                }

                capIds[packetCapHost] = currentDuplicateCapId;

                // Key made from HostID, a fixed string and the occurrence number; AddLatencies
                // must build the identical key to find this record.
                capUniqueId = DeploymentService.QuoteDirectory(packetCapHost.HostID, SymbolList.QuoteDirectory(3464), currentDuplicateCapId);

                int hostIndex;
                if (!hostIndexes.TryGetValue(capUniqueId, out hostIndex))
                {
                    // UniqueID text made from the hex of HostID and the hex of the document's hash
                    // code.
                    var item = FormTree.QuoteDirectory(SymbolList.QuoteDirectory(44505), BitConverter.ToString(BitConverter.GetBytes(packetCapHost.HostID)).Replace(SymbolList.QuoteDirectory(3430), string.Empty), SymbolList.QuoteDirectory(3430), BitConverter.ToString(BitConverter.GetBytes(document.GetHashCode())).Replace(SymbolList.QuoteDirectory(3430), string.Empty));

                    // The new record's index is its position once added to this.hosts.
                    hostIndex = this.hosts.Count;
                    hostIndexes.Add(capUniqueId, hostIndex);
                    var host = new ActivatorLayout()
                    {
                        IPAddress = FormatIPAddress(packetCapHost.IPAddress),
                        HostName = Utils.SolutionSerializerDirectoryTable.QuoteDirectory(packetCapHost.IPAddress) ? string.Empty : packetCapHost.PreferredName,
                        UniqueID = item,
                        StartOffset = startIndex,
                        Latencies = new List<Int16>(startIndex)
                    };
                    this.hosts.Add(host);
                }

                // capIndex is zero-based, so hop n is stored at HostIndexes[n - 1].
                descriptor.HostIndexes[capIndex] = hostIndex;
            }
        }

        /// <summary>
        /// Appends one latency per host of the sample at position index - 1, first padding any
        /// positions the host skipped, so that afterward SampleCount + StartOffset equals index for
        /// every host it touched.
        /// </summary>
        private void AddLatencies(PackageService sample, int index, Dictionary<string, int> hostIndexes, MenuItemService entities, Seldevel.Model.Hosts hostList)
        {
            // Occurrence counts are rebuilt the same way as in AddHosts; a key not registered
            // there makes the lookup below throw KeyNotFoundException.
            var caps = new Dictionary<SymbolEditor, int>();

            foreach (var item in sample.QuoteDirectory.Hosts)
            {
                var hop = item.Key;
                var packetCapHost = item.Value;
                var capUniqueId = string.Empty;
                var currentDuplicateCapId = 0;

                if (caps.TryGetValue(packetCapHost, out currentDuplicateCapId))
                {
                    currentDuplicateCapId++;
                }
                else
                {
                    currentDuplicateCapId = 1;
                }

                caps[packetCapHost] = currentDuplicateCapId;

                capUniqueId = DeploymentService.QuoteDirectory(packetCapHost.HostID, SymbolList.QuoteDirectory(3464), currentDuplicateCapId);

                float latency;
                // A hop missing from HostLatencies falls back to PackageInvoker.logMap.
                if (!sample.HostLatencies.TryGetValue(hop, out latency))
                {
                    latency = PackageInvoker.logMap;
                }

                var host = this.hosts[hostIndexes[capUniqueId]];

                //check if the host already has data for this index.  If it doesn't,
                // we have to fill in data.
                if (host.SampleCount + host.StartOffset >= index)
                {
                    //check if this is not the empty host.  If it isn't then
                    // the code didn't do everything it needs to do.
                    if (packetCapHost != hostList.EmptyHost)
                    {
                        // A host other than the empty host already covering this position means a
                        // sample was added twice, so the export stops here.
                        throw new MemoryInvoker(SymbolList.QuoteDirectory(44514));
                    }
                }
                else
                {
                    //if this packet is a start trace capture, then we want to fill in the data
                    //up to 2 samples before this
                    if (sample.IsStartTrace && index > 2)
                    {
                        // For a start trace, pad to index - 2 and then fill the gap slot left by
                        // CollectTimeline. For example, with index 5 and two stored values from
                        // offset 0, this adds one pad value and one gap value, then the latency
                        // below, making five.
                        host.QuoteDirectory(index - 2, ActionInfo.ConditionDictionary.lastTimer);
                        host.Latencies.Add(ActionInfo.ViewOutline(PackageInvoker.lastTimer));
                        host.SampleCount++;
                    }
                    else
                    {
                        // Otherwise pad any skipped positions up to index - 1, so the latency
                        // below lands at index - 1.
                        host.QuoteDirectory(index - 1, ActionInfo.ConditionDictionary.lastTimer);
                    }

                    host.Latencies.Add(ActionInfo.ViewOutline(latency));
                    host.SampleCount++;
                }
            }
        }
    }
}
