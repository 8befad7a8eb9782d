/*
 * Keeps a JSON exception log file up to date from a background consumer. Callers post bundles to a
 * dataflow buffer, and a long-running task drains whatever is available in batches and merges each
 * batch into the file while holding it exclusively. Each write reads the whole file, parses it
 * (blank or invalid JSON becomes an empty state), merges the bundles and rewrites the file from
 * the start. File opens are retried for about half a second, and the log can also be packed with
 * other files into an in-memory zip or read back filtered by cloud id.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using System.Threading.Tasks.Dataflow;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Text;
using System.Linq;

namespace CoreLib
{
    public class QueueLoader : IDisposable
    {
		/// <summary>
		/// Path of the JSON log; every read and write of it goes through OpenFile.
		/// </summary>
		private string filePath;
        /// <summary>
        /// OpenFile retries every 30 ms until 500 ms have passed, so a file held throughout gets
        /// roughly 17 attempts (at 0, 30, … 480 ms).
        /// </summary>
        private const double RetryTimeout = 500d;
        private const double RetryDelay = 30d;
        private BufferBlock<ExceptionBundle> queue		= new BufferBlock<ExceptionBundle>();
        private ProjectInfo onInitialized;
        /// <summary>
        /// Never set anywhere, so Wait always times out and acts as a 30 ms pause between retries.
        /// </summary>
        private Lazy<System.Threading.ManualResetEventSlim> retryWait = new Lazy<System.Threading.ManualResetEventSlim>(() => new System.Threading.ManualResetEventSlim());

        public QueueLoader(string filePath, ProjectInfo onInitialized)
        {
            this.filePath = filePath;
            this.onInitialized	= onInitialized;

			// LongRunning gives the blocking consumer loop its own thread rather than a pool
			// thread.
			var task = Task.Factory.StartNew(ProcessQueue, TaskCreationOptions.LongRunning);
        }

        public void QuoteDirectory(ExceptionBundle bundle)
        {
            // Returns at once on the unbounded buffer; after Dispose the bundle is declined and
            // not written.
            queue.Post(bundle);
        }

        public void AllocateDirectory(ExceptionBundle bundle)
        {
            // Writes on the caller's thread, bypassing the queue; the exclusive open in OpenFile
            // keeps it from interleaving with the consumer.
            var bundles = new ExceptionBundle[1];
			bundles[0] = bundle;
			WriteBundles(bundles);
        }

        public XmlFileSite PublishAssembly(IEnumerable<ActivityInfo> files = null)
        {
			try
			{
				using(var buffer = new MemoryStream())
				{
					var cleanups = new List<Action>();
					using(var archive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
					{
						var entries = new List<ActivityInfo>();
						if(files != null)
						{
							entries.AddRange(files);
						}

						// The log is added only when no given entry already resolves to it, so it
						// is not zipped twice.
						if(!entries.Any(IsLogFile))
						{
							entries.Add(new ActivityInfo(Path.GetFileName(this.filePath), this.filePath));
						}

						foreach(var entry in entries)
						{
							// A failing entry is skipped and the remaining files are still zipped.
							try
							{
								var entryName = entry.FileName;
								var entryPath = entry.FilePath;
								using(var input = OpenFile(entryPath))
								{
									using(var reader = new StreamReader(input, Encoding.UTF8))
									{
										var content = reader.ReadToEnd();

										using(var output = archive.CreateEntry(entryName, CompressionLevel.Fastest).Open())
										{
											using(var writer = new StreamWriter(output))
											{
												writer.Write(content);
											}
										}
									}
								}

								// Truncation is deferred: the actions go to XmlFileSite unrun, so
								// files are emptied only if they are invoked.
								if(ProjectResolver.QuoteDirectory(entryPath, this.filePath))
								{
									cleanups.Add(() =>
									{
										using(var stream = OpenFile(entryPath, true))
										{
											stream.SetLength(0);
											stream.Flush();
										}
									});
								}
							}
							catch
							{
							}
						}
					}

					// Read after the archive is disposed, because the zip's central directory is
					// written on disposal; leaveOpen keeps the buffer usable.
					return new XmlFileSite(buffer.ToArray(), cleanups);
				}
			}
			catch
			{
				return ActivatorQueue.currentFilter;
			}
        }

        private void ProcessQueue()
        {
			Utils.StoreLayoutDirectoryTable.QuoteDirectory(SymbolList.QuoteDirectory(46179));

			try
			{
				// The writable open creates the file if missing before onInitialized receives the
				// path.
				using(var stream = OpenFile(filePath, true))
				{
					onInitialized(filePath);
				}
			}
			catch
			{
			}

			do
			{
				// Waits for data; false only after Dispose has completed the buffer and it is
				// empty, which ends the thread.
				if(!queue.OutputAvailableAsync().GetAwaiter().GetResult())
				{
					break;
				}

				try
				{
					IList<ExceptionBundle> bundles;
					// Takes every queued bundle, so several posts cost one file rewrite.
					if(!queue.QuoteDirectory(out bundles))
					{
						continue;
					}

					WriteBundles(bundles.ToArray());
				}
				catch (Exception)
				{
					// After a failed write, bundles queued meanwhile are discarded too.
					IList<ExceptionBundle> dropped;
					var received = queue.QuoteDirectory(out dropped);
				}
			}
			while(true);
        }

        private void WriteBundles(params ExceptionBundle[] bundles)
        {
			// The exclusive handle spans both the read and the rewrite, so no other writer can
			// slip in between.
			using(var stream = OpenFile(this.filePath, true))
			using(var reader = new StreamReader(stream, Encoding.UTF8))
			{
				var content = reader.ReadToEnd();

				var state = ParseState(content);

				MergeBundles(state, bundles);
		
				var json = JsonConvert.SerializeObject(state, Formatting.Indented);

				// Truncating first means a shorter JSON leaves no tail of the old content;
				// Position is reset because ReadToEnd moved it to the end.
				stream.SetLength(0);
				stream.Flush();
				stream.Position = 0;
				using(var writer = new StreamWriter(stream, Encoding.UTF8))
				{
					writer.Write(json);
				}
			}
        }

        private ExceptionLogState ParseState(string json)
        {
			var state = new ExceptionLogState();
			if(string.IsNullOrWhiteSpace(json))
			{
				state = new ExceptionLogState();
			}
			else
			{
				try
				{
					state = JsonConvert.DeserializeObject<ExceptionLogState>(json);
				}
				catch(Exception)
				{
					// Corrupt content is dropped; the next rewrite keeps only the newly merged
					// bundles.
					state = new ExceptionLogState();
				}
			}

			return state;
        }

        private void MergeBundles(ExceptionLogState state, ExceptionBundle[] bundles)
        {
			foreach(var bundle in bundles)
			{
				var occurrence = state.Occurrences.FirstOrDefault(o => ProjectResolver.QuoteDirectory(o.ExceptionHash, bundle.StackTraceHash));
				if(occurrence == null)
				{
					occurrence = new ExceptionOccurrence()
					{
						ExceptionHash = bundle.StackTraceHash
					};
					state.Occurrences.Add(occurrence);
				}

				// Only the newest bundle per hash is kept while timestamps accumulate: three
				// same-hash bundles leave one bundle and three timestamps.
				var removed = state.Bundles.RemoveAll(x => ProjectResolver.QuoteDirectory(x.StackTraceHash, bundle.StackTraceHash));
				state.Bundles.Add(bundle);
				occurrence.OccurrenceTimestamps.Add(bundle.DateTimeOccured);
			}
        }

		private FileStream OpenFile(string path, bool writable = false)
		{
			var started = DateTime.UtcNow;
			Exception lastError = null;

			do
			{
				try
				{
					// Read mode needs an existing file and shares only with readers, so it fails
					// and retries while a writer holds it.
					return writable ? File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None) : File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				catch(Exception error)
				{
					lastError = error;
				}

				retryWait.Value.Wait(TimeSpan.FromMilliseconds(RetryDelay));
			}
			while(DateTime.UtcNow.Subtract(started).TotalMilliseconds < RetryTimeout);

			// Once the window ends, the exception from the last attempt propagates.
			throw lastError;
		}

        public void Dispose()
        {
            queue.Complete();
        }

        public IEnumerable<ExceptionBundle> ChangeDomain(long cloudId)
        {
			// Runs only when enumeration starts; if reading fails, ReadLog gives null, which
			// parses to an empty state and yields nothing.
			var state = ParseState(ReadLog());
			foreach(var bundle in state.Bundles)
			{
				// Strictly greater: with cloudId 5, a bundle with 5 is skipped and one with 6 is
				// yielded.
				if(bundle.CloudID <= cloudId)
				{
					continue;
				}

				yield return bundle;
			}
        }

        private string ReadLog()
        {
			try
			{
				using(var stream = OpenFile(this.filePath))
				using(var reader = new StreamReader(stream, Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
			catch
			{
				return null;
			}
        }

        private bool IsLogFile(ActivityInfo file)
        {
            // Both paths are made absolute first, so relative spellings are resolved against the
            // current directory.
            return ProjectResolver.QuoteDirectory(Path.GetFullPath(file.FilePath), Path.GetFullPath(this.filePath));
        }
    }

    internal static class DriveSite
    {
		/// <summary>
		/// Drains everything available without waiting; returns true only if at least one item came
		/// out, and items is never null.
		/// </summary>
		public static bool QuoteDirectory<T>(this IReceivableSourceBlock<T> source, out IList<T> items)
        {
            IList<T> received	= new List<T>();
			var item = default(T);
            while(source.TryReceive(out item))
            {
                received.Add(item);
            }

            items = received;
            return items.Count > 0;
        }
    }
}
