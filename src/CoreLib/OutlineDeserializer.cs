using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Commands;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.NetUtil;

namespace CoreLib
{
    /// <summary>
    /// The first reader of LoadPP2: reads a trace file (StoreDictionary) into a new document and,
    /// given a session store, saves it as a new session; given HoldInMemory instead, the document
    /// is the engine's collector that it makes, held in memory. Bytes that are not a trace file are
    /// handed on: OperationCompleted starts the pcap reader and Invoke answers ReadPCAP. No
    /// password is asked for, so the reader's CRC check is not made on this path.
    /// </summary>
    public class OutlineDeserializer
    {
        private readonly byte[] fileBytes;
        private readonly ServerType persistence;
        private readonly int numOfSamples;
        private readonly string targetDescription;

        public OutlineDeserializer(byte[] fileBytes, List<OutlineSerializer> summaries, ServerType persistence, string newSessionID, int numOfSamples, string targetDescription)
        {
            this.fileBytes = fileBytes;
            this.persistence = persistence;
            this.numOfSamples = numOfSamples;
            this.targetDescription = targetDescription;
            NewSessionID = string.IsNullOrEmpty(newSessionID) ? Guid.NewGuid().ToString() : newSessionID;
        }

        public event Action OperationCompleted;

        public event Action<float, string> ProgressUpdate;

        /// <summary>
        /// The outcome of the last Invoke; Failed tells whether the file was refused.
        /// </summary>
        public SerializationException DynamicContext { get; private set; }

        /// <summary>
        /// The reader's result, which is the reader itself.
        /// </summary>
        public OutlineDeserializer JA => this;

        public string NewSessionID { get; }

        /// <summary>
        /// Makes the engine's collector for a session ID, when the file is held in memory rather
        /// than stored.
        /// </summary>
        public Func<string, ComponentConverter> HoldInMemory { get; set; }

        public Task<SerializationReturnCode> Invoke(CancellationToken token)
        {
            return Task.Run(() =>
            {
                // Trace files start with their header's FileId, 0xff (ConnectionProvider).
                if (fileBytes == null || fileBytes.Length == 0 || fileBytes[0] != 0xff)
                {
                    OperationCompleted?.Invoke();
                    return SerializationReturnCode.ReadPCAP;
                }

                var progress = new ProgressInfo(null);
                progress.ProgressChanged += args => ProgressUpdate?.Invoke(args.ProgressPercent, args.StatusMessage);
                try
                {
                    using (token.Register(progress.Cancel))
                    {
                        Import(new MemoryStream(fileBytes), persistence, NewSessionID, numOfSamples, targetDescription, progress, HoldInMemory);
                    }
                    DynamicContext = new SerializationException(NewSessionID, false);
                    return SerializationReturnCode.ReadSnapshot;
                }
                catch (OperationCanceledException)
                {
                    DynamicContext = SerializationException.SerializeOperationCancelled();
                }
                catch (Exception ex)
                {
                    DynamicContext = new SerializationException(ex.Message, true);
                }
                return SerializationReturnCode.ReadSnapshotFailed;
            });
        }

        /// <summary>
        /// Reads a trace file into a new document (the collector holdInMemory makes, closed again
        /// when the file is refused), keeps its newest numOfSamples samples (0 or less: all) and,
        /// given a store, saves it under sessionID.
        /// </summary>
        internal static void Import(Stream stream, ServerType persistence, string sessionID, int numOfSamples, string targetDescription, ProgressInfo progress, Func<string, ComponentConverter> holdInMemory)
        {
            var document = holdInMemory?.Invoke(sessionID) ?? new ComponentConverter(null, null, null, CollectorMode.Local, sessionID, 0);
            try
            {
                StoreDictionary.ClearAssistant(document, stream, progress, null);
            }
            catch
            {
                if (holdInMemory != null)
                    document.Close(false);
                throw;
            }

            var sampleSets = document.Entities.SampleSets;
            if (numOfSamples > 0 && sampleSets.Count > numOfSamples)
            {
                sampleSets.BuildSelection(0, sampleSets.Count - numOfSamples);
            }

            document.DisposeAddin.OriginalTarget = string.IsNullOrEmpty(targetDescription) ? document.Hosts.TargetHost.PreferredName : targetDescription;
            if (persistence != null)
            {
                var session = persistence.DisconnectImage(sessionID, document.DisposeAddin.OriginalTarget);
                session.DisconnectImage(document.Entities, document.Hosts, progress);
            }
        }
    }
}
