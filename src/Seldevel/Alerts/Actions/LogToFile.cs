using MetaUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Utils;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions {
	/// <summary>
	/// Appends a templated trace entry to a log file, writing only once the trace that fired the
	/// alert has completed.
	/// </summary>
	public class LogToFile : AlertAction {

		/// <summary>
		/// Trace dates of alerts that fired before their trace finished; a date is removed when its
		/// trace completes and the entry is written.
		/// </summary>
		private List<DateTime> _triggeredSampleSets = new List<DateTime>();
		/// <summary>
		/// Never set, so WaitOne here only serves as a timed pause between write retries.
		/// </summary>
		private ManualResetEvent waitEvent = new ManualResetEvent(false);
		private class RouteHost {
			public int Hop { get; set; }
			public string IPAddress { get; set; }
			public string Hostname { get; set; }
		}
		private class LogTemplateDataSource : AlertTemplateDataSource {
			public List<RouteHost> Route { get; } = new List<RouteHost>();
			public List<string> HopLatencies { get; } = new List<string>();
			public bool RouteChanged { get; set; }
			public DateTime TraceStarted { get; set; }
		}

		/// <summary>
		/// Starts at -1 so the first logged trace always counts as a route change.
		/// </summary>
		private long lastRouteID = -1;

		public LogToFile() { }


		public override string TypeID {
			get { return "log_to_file_alert"; }
		}

		public override string TypeName {
			get { return "Log To File"; }
		}

		[Setting()]
		public string LogFile { get; set; }
		/// <summary>
		/// The route table is printed only when RouteChanged is true; every entry then adds a line
		/// of the current time and the hop latencies.
		/// </summary>
		[Setting("{{#if RouteChanged}}\n\t{{#each Route}}\n\t{{Hop}}\t{{IPAddress}}\t{{Hostname}}{{/each}}\n\n{{/if}}{{Now}},\t{{#each HopLatencies}}{{this}},\t{{/each}}")]
		public string EntryTemplate { get; set; }
		[Setting("{{Host.PreferredName}}")]
		public string DefaultLogFileName { get; set; }

		protected override void PerformStart() {
			(Collector as ComponentConverter).TraceCompleteEvent += HardCollector_TraceCompleteEvent;
		}
		protected override void PerformStop() {
			(Collector as ComponentConverter).TraceCompleteEvent -= HardCollector_TraceCompleteEvent;
		}

		private string GetTemplatedFilePath(AlertTemplateDataSource dataSource) {
			var templatedFileName = RenderTemplateFilePath(LogFile, dataSource, null);
			templatedFileName = global::Utils.PathHelper.ResolvePath(templatedFileName, null, true);

			// The directory must exist before AppendAllLines, which creates the file but not its
			// folder.
			DirectoryInfo di = System.IO.Directory.CreateDirectory(Path.GetDirectoryName(templatedFileName)); //Create folder if it doesn't exist

			return templatedFileName;
		}
		private IEnumerable<string> GetTemplatedEntryLines(LogTemplateDataSource dataSource) {
			var templatedEntry = RenderTemplate(EntryTemplate, dataSource);
			// Splitting on both '\n' and '\r' turns each "\r\n" into an extra empty line.
			return templatedEntry.Split(new[] { '\n', '\r' });
		}

		private void AddTraceDataToTemplateSource(LogTemplateDataSource dataSource, CoreLib.PackageService sampleSet) {
			dataSource.TraceStarted = sampleSet.TraceDatime;
			foreach (var node in sampleSet.QuoteDirectory.Hosts) {
				dataSource.Route.Add(new RouteHost() {
					Hop = node.Key,
					Hostname = node.Value.PreferredName,
					IPAddress = (!node.Value.IPAddress.Equals(System.Net.IPAddress.None)) ? node.Value.IPAddress.ToString() : "*"
				});
			}
			foreach (var hostLatency in sampleSet.HostLatencies) {
				// Negative latencies are codes, not times: errors print "X", other codes print
				// "*". For example, 12.3456 prints as 12.35.
				if (hostLatency.Value >= 0f)
					dataSource.HopLatencies.Add(Math.Round(hostLatency.Value, 2).ToString());
				else
					dataSource.HopLatencies.Add(LatencyHelper.IsError(hostLatency.Value) ? "X" : "*");
			}
		}

		private LogTemplateDataSource CreateLogTemplateDataSource(CoreLib.PackageService sampleSet) {
			var defaultDataSource = base.CreateDefaultTemplateDataSource();
			var dataSource = new LogTemplateDataSource() {
				AlertAction = defaultDataSource.AlertAction,
				Collector = defaultDataSource.Collector,
				Host = defaultDataSource.Host,
				AlertName = defaultDataSource.AlertName
			};

			// With a null sample the entry renders with an empty route and no latencies.
			if (sampleSet != null) AddTraceDataToTemplateSource(dataSource, sampleSet);
			return dataSource;
		}

		public override string PerformTestAlert() {
			var result = new JObject();

			var collector = Collector as ComponentConverter;
			if (collector == null)
				throw new Exception("No collector is available to provide test data.");

			// Takes the newest complete sample set, so a trace still in progress is not used for
			// the test.
			var sample = collector.Entities.SampleSets.Items.AsEnumerable().Reverse().FirstOrDefault((t) => t.IsComplete);

			var dataSource = CreateLogTemplateDataSource(sample);
			// Forced so that the test output always shows the route table.
			dataSource.RouteChanged = true;

			try {
				var templatedFileName = GetTemplatedFilePath(dataSource);
				var templatedEntry = GetTemplatedEntryLines(dataSource);

				result["file_path"] = JToken.FromObject(templatedFileName);
				result["entry"] = JToken.FromObject(string.Join(Environment.NewLine, templatedEntry));

				var header = new List<string>(templatedEntry);
				// The separator is written to the file only, not into the returned entry.
				header.Insert(0, "-------------------------------------------------------");
				File.AppendAllLines(templatedFileName, header, Encoding.UTF8);
			} catch (Exception exc) {
				result["error"] = JToken.FromObject(exc.Message);
			}

			return result.ToString();
		}

		public override void PerformAction(CoreLib.StubScope state, bool didChange, ITraceEventArgs traceEventArgs) {
			if (traceEventArgs.TraceComplete)
				WriteLogEntry(traceEventArgs);
			else {
				// Remove before Add keeps each trace date in the list at most once if the alert
				// fires repeatedly.
				lock (_triggeredSampleSets) {
					_triggeredSampleSets.Remove(traceEventArgs.TraceDate);
					_triggeredSampleSets.Add(traceEventArgs.TraceDate);
				}
			}

			LastPerformResultDescription = string.Format("File: {0}",
				GetTemplatedFilePath(base.CreateDefaultTemplateDataSource())
				);
		}

		private void HardCollector_TraceCompleteEvent(ITraceEventArgs traceEventArgs)
		{
			lock (_triggeredSampleSets) {
				// Only traces this alert fired on are logged; Remove also makes sure each trace is
				// written once.
				if (!_triggeredSampleSets.Remove(traceEventArgs.TraceDate))
					return;
			}

			WriteLogEntry(traceEventArgs);
		}

		private void WriteLogEntry(ITraceEventArgs traceEventArgs) {
			// Matches on the exact trace time; if nothing matches, the entry is written without
			// trace data.
			var sample = (Collector as ComponentConverter).Entities.SampleSets.Items.AsEnumerable().Reverse().FirstOrDefault(t => t.TraceDatime == traceEventArgs.TraceDate);

			var dataSource = CreateLogTemplateDataSource(sample);

			if (sample != null) {
				dataSource.RouteChanged = sample.QuoteDirectory.RouteID != lastRouteID;
				lastRouteID = sample.QuoteDirectory.RouteID;
			}
			var templatedFileName = GetTemplatedFilePath(dataSource);
			var templatedEntry = GetTemplatedEntryLines(dataSource);

			//Try to access the file, ignoring IO exceptions. This occurs when writes conflict with reads.
			Exception exc = null;
			bool written = false;
			// Up to three attempts with about 15 ms between them; only the last failure is
			// reported.
			for (int i = 0; i < 3; i++) {
				try {
					File.AppendAllLines(templatedFileName, templatedEntry, Encoding.UTF8);

					written = true;
					//Success, break out of loop
					break;
				} catch (Exception e) {
					//Failed, wait a bit and try again
					exc = e;
					waitEvent.WaitOne(15);
				}
			}

			//If the file wasn't written, report the last exception that we caught
			if (!written && exc != null)
				TriggerContextException(exc);
		}
	}
}
