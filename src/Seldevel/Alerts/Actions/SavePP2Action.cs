/*
 * Saves recent collector data returned by the ping server's SavePP2 call to a file when the alert
 * triggers. PerformAction remembers the trace numbers that fired before their trace completed, and
 * the TraceCompleteEvent handler saves those on completion; traces that are already complete are
 * saved at once. The saved window ends at the collector's current data end and starts
 * SecondsToSave earlier, but never before the data start. Each save recreates the file, so it
 * holds only the latest window.
 */
using MetaUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Utils;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions {
	public class SavePP2Action : AlertAction {

		/// <summary>
		/// Trace numbers awaiting completion; locked on every access.
		/// </summary>
		private List<long> _triggeredSampleSets = new List<long>();

		public SavePP2Action() { }


		public override string TypeID {
			get { return "save_pp2_alert"; }
		}

		public override string TypeName {
			get { return "Save PP2"; }
		}

		[Setting()]
		public string PP2Path { get; set; }

		[Setting("{{Host.PreferredName}}")]
		public string DefaultPP2FileName { get; set; }

		/// <summary>
		/// Length of the saved window in seconds; with 0 the window both starts and ends at the
		/// data end.
		/// </summary>
		[Setting()]
		public double SecondsToSave { get; set; }

		protected override void PerformStart() {
			var collector = this.Collector as CoreLib.ComponentConverter;
			// A collector that is not a ComponentConverter is accepted here but then raises no
			// completion events.
			if (collector != null) {
				collector.TraceCompleteEvent += HardCollector_TraceCompleteEvent;
			}
		}
		protected override void PerformStop() {
			var collector = this.Collector as CoreLib.ComponentConverter;
			if (collector != null) {
				collector.TraceCompleteEvent -= HardCollector_TraceCompleteEvent;
			}
		}

		private string GetTemplatedFilePath(AlertTemplateDataSource dataSource) {
			var templatedFileName = RenderTemplateFilePath(PP2Path, dataSource, null);
			templatedFileName = global::Utils.PathHelper.ResolvePath(templatedFileName, "routespy", true);

			DirectoryInfo di = System.IO.Directory.CreateDirectory(Path.GetDirectoryName(templatedFileName)); //Create folder if it doesn't exist

			return templatedFileName;
		}

		public override string PerformTestAlert() {
			var result = new JObject();

			// Thrown outside the try, so a missing collector propagates instead of landing in the
			// JSON "error" field.
			if ((Collector as CoreLib.ComponentConverter) == null)
				throw new Exception("No collector is available to provide test data.");

			var dataSource = base.CreateDefaultTemplateDataSource();

			try {
				var templatedFileName = GetTemplatedFilePath(dataSource);

				var routeSpyClient = this.AlertSystem as AlertSystem;
				if (routeSpyClient != null) {
					// File.Create truncates any existing file; if AlertSystem is not an
					// AlertSystem, no file is created but the path is still reported.
					using (var fs = System.IO.File.Create(templatedFileName)) {
						var currentDataTemporals = this.Collector.GetDataTemporals();
						var startDate = currentDataTemporals.Start;
						var endDate = currentDataTemporals.End;
						var secondsDateTime = endDate.Subtract(TimeSpan.FromSeconds(this.SecondsToSave));

						// E.g. data from 10:00 to 10:05 with SecondsToSave 60 gives 10:04; with
						// 600 the computed 09:55 is before the data start, so 10:00 is used.
						var actualStartDateTime =
							startDate > secondsDateTime
							? startDate
							: secondsDateTime;

						// .Result blocks until the server replies, and a failed task surfaces here
						// as an AggregateException caught below.
						var data = routeSpyClient.PingServer.SavePP2(Collector.CollectorID, actualStartDateTime, endDate, 10000, routeSpyClient.LicenseService.GetCurrent()).Result;
						// A null reply leaves the newly created file empty.
						if (data != null)
							fs.Write(data, 0, data.Length);
						fs.Flush();
					}

				}

				result["file_path"] = JToken.FromObject(templatedFileName);
			} catch (Exception exc) {
				result["error"] = JToken.FromObject(exc.Message);
			}

			return result.ToString();
		}

		public override void PerformAction(CoreLib.StubScope state, bool didChange, ITraceEventArgs traceEventArgs) {
			if (traceEventArgs.TraceComplete)
				SavePP2Entry(traceEventArgs);
			else {
				lock (_triggeredSampleSets) {
					// Remove before Add keeps one entry per trace number.
					_triggeredSampleSets.Remove(traceEventArgs.TraceNumber);
					_triggeredSampleSets.Add(traceEventArgs.TraceNumber);
				}
			}

			LastPerformResultDescription = string.Format("File: {0}",
				GetTemplatedFilePath(base.CreateDefaultTemplateDataSource())
				);
		}

		private void HardCollector_TraceCompleteEvent(ITraceEventArgs traceEventArgs)
		{
			lock (_triggeredSampleSets) {
				// Saves only traces that PerformAction remembered, and each at most once.
				if (!_triggeredSampleSets.Remove(traceEventArgs.TraceNumber))
					return;
			}

			SavePP2Entry(traceEventArgs);
		}

		/// <summary>
		/// async void: exceptions never reach the caller, so errors are recorded in
		/// LastPerformResultDescription instead.
		/// </summary>
		private async void SavePP2Entry(ITraceEventArgs traceEventArgs) {
			try {
				var dataSource = base.CreateDefaultTemplateDataSource();
				var templatedFileName = GetTemplatedFilePath(dataSource);

				var routeSpyClient = this.AlertSystem as AlertSystem;
				if (routeSpyClient != null) {
					// The file is created before the await, so it stays open and empty until the
					// server replies.
					using (var fs = File.Create(templatedFileName)) {
						var currentDataTemporals = this.Collector.GetDataTemporals();
						var startDate = currentDataTemporals.Start;
						var endDate = currentDataTemporals.End;
						var secondsDateTime = endDate.Subtract(TimeSpan.FromSeconds(this.SecondsToSave));

						var actualStartDateTime =
							startDate > secondsDateTime
							? startDate
							: secondsDateTime;

						var data = await routeSpyClient.PingServer.SavePP2(Collector.CollectorID, actualStartDateTime, endDate, 10000, routeSpyClient.LicenseService.GetCurrent());
						if (data != null)
							fs.Write(data, 0, data.Length);
						fs.Flush();
					}

				}

			} catch (Exception exc) {
				LastPerformResultDescription = string.Format("Error writing data to file: {0}", exc.Message);
			}
		}
	}
}
