/*
 * Adds the alert's host to a summary, or removes it, when the alert triggers or is tested; the
 * summary is found by its unique ID. A missing or unknown summary ID raises
 * ModifySummaryException, which PerformAction turns into its result description, while other
 * failures go to TriggerContextException.
 */
using MetaUI;
using System;
using Seldevel.Settings;
using Seldevel.Model;
using Seldevel.Common;

namespace Seldevel.Alerts.Actions
{
	/// <summary>
	/// Marks configuration problems that PerformAction reports as a description rather than as an
	/// error.
	/// </summary>
	public class ModifySummaryException : Exception {
		public ModifySummaryException() : base() { }
		public ModifySummaryException(string message) : base(message) { }
		public ModifySummaryException(string message, Exception innerException) : base(message, innerException) { }
	}
	public class ModifySummary : AlertAction
	{
		public ModifySummary() { }

		public override string TypeID	{ get { return "modify_summary"; } }
		public override string TypeName	{ get { return "Modify Summary"; } }
		

		[Setting("true")]
		public bool AddToSummary { get; set; }
		
		[Setting()]
		public string SummaryID { get; set; }
		

		public override void PerformAction(CoreLib.StubScope state, bool didChange, ITraceEventArgs traceEventArgs) {
			// Set first so the description states the intent; it is replaced by the message if the
			// summary cannot be resolved.
			LastPerformResultDescription = (AddToSummary ? "Adding" : "Removing") + " host on " + SummaryID;
			try	{
				DoAddOrRemove(Collector.CollectorID, Host.HostID);
			} catch(ModifySummaryException ex) {
				LastPerformResultDescription = ex.Message; //to display we did nothing
			} catch(Exception ex) {
				TriggerContextException(ex);
			}
		}

		private void DoAddOrRemove(string collectorID, int hostID) {
			if(string.IsNullOrEmpty(SummaryID))
				throw new ModifySummaryException("No summary id specified.");

			// A non-null result that is not an ISummary makes this cast throw, and that reaches
			// TriggerContextException; null is reported below.
			var summary = (ISummary)this.PingServer.FindSummaryByUniqueID(this.SummaryID);
			if(summary == null)
				throw new ModifySummaryException($"Summary with SummaryID {this.SummaryID} was not found.");

			if(this.AddToSummary) {
				summary.AddHost(collectorID, hostID);
			} else {
				summary.RemoveHost(collectorID, hostID);
			}
		}

		public override string PerformTestAlert()	{
			// Unlike PerformAction, this lets every exception propagate to the caller.
			DoAddOrRemove(Collector.CollectorID, Host.HostID);
			return null;
		}

		protected override void PerformStart() {}
		protected override void PerformStop() {}
	}
}
