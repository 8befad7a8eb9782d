/*
 * Runs a background loop that repeatedly trims the sample data each running addin holds. The
 * constructor starts a long-running task right away. Until the token is cancelled, that task wakes
 * when the wait handle is signaled or after 30 seconds, fetches the addins through a callback, and
 * passes each one to ProcessOne. ProcessOne works out a cutoff time from the license mode, cuts
 * the sample sets before it, and removes stored devices that nothing still refers to. All of this
 * work locks on addin.Entities, and exceptions go to the error callback instead of ending the
 * loop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Licensing;
using Seldevel.Controller;
using Helpers;

namespace CoreLib
{
	internal class AddinLoader
	{
		public AddinLoader (CancellationTokenSource token, AutoResetEvent waitHandle, Action<Exception> errorCallback, Func<LicenseStatusMode> licenseStatusCallback, Func<ComponentConverter[]> allAddins)
		{
			mToken = token;
			mWaitHandle = waitHandle;
			mGetAllAddins = allAddins;
			mLicenseStatusCallback = licenseStatusCallback;
			mErrorCallback = errorCallback;
			// The task is started last so that Run never reads a field that is still unassigned.
			// LongRunning asks the default scheduler for a dedicated thread, because this loop
			// never returns to the pool.
			mTask = Task.Factory.StartNew (Run, TaskCreationOptions.LongRunning);
		}
		
		void Run ()
		{
			AddinService.SetThreadPriority (System.Threading.ThreadPriority.Lowest);
			while (!mToken.IsCancellationRequested) {
				// A pass runs whether the handle was signaled or the 30-second timeout ran out, so
				// calling Set on the handle only brings the next pass forward.
				bool signaled = mWaitHandle.WaitOne (TimeSpan.FromSeconds (30));
				try {
					// The token is checked again after waking, so a cancel that arrives during the
					// wait does not cause one more pass.
					if (mToken.IsCancellationRequested)
						break;
					var addins = mGetAllAddins ();
					for (int i = 0; i < addins.Length; i++) {
						var addin = addins [i];
						ProcessOne (addin);
					}
				} catch (Exception ex) {
					mErrorCallback (ex);
				}
			}
		}
		
		public void ProcessOne (ComponentConverter addin)
		{
			try {
				if (addin.Status != CollectorStatus.Running)
					return;
				
				// TryEnter does not block. If another thread holds the Entities lock, this addin
				// is skipped until a later pass. The lock statements below enter the same monitor
				// again, which is allowed because the monitor is reentrant.
				if (!Monitor.TryEnter (addin.Entities))
					return;
				try {
					DateTime earliestValid = Helpers.DateTimeHelper.Normalize (DateTime.UtcNow, TimeSpan.FromSeconds (600));
					// In Free mode, only the last 1000 sample sets are kept. For example, with a
					// Count of 1500, index 500 becomes the first kept entry. It is marked
					// IsStartTrace, and the cutoff is taken from InsertDisk[500]. With 1 to 1000
					// entries, the cutoff is the first entry's TraceDatime instead.
					if (mLicenseStatusCallback () == LicenseStatusMode.Free) {
						lock (addin.Entities) {
							if (addin.Entities.SampleSets.Count > 1000) {
								var first = addin.Entities.SampleSets.RemoveNode [addin.Entities.SampleSets.Count - 1000];
								
								if (!first.IsStartTrace)
									first.IsStartTrace = true;
								
								earliestValid = addin.Entities.SampleSets.InsertDisk [addin.Entities.SampleSets.Count - 1000];
								addin.DisposeAddin.ChangeAssembly (addin.Entities, addin.Hosts, Utils.ToolboxQueueDirectoryTable.BuildCondition(0L), Helpers.DateTimeHelper.Normalize (earliestValid, TimeSpan.FromSeconds (1)));
							} else if (addin.Entities.SampleSets.Count > 0) {
								earliestValid = addin.Entities.SampleSets.RemoveNode [0].TraceDatime;
							}
						}
						
						// Free mode empties the queue entirely, so on the next non-Free pass the
						// cutoff falls back to the 600-second default.
						lock (addin.sAddinPostErrorQueue) {
							addin.sAddinPostErrorQueue.Clear ();
						}
					} else {
						lock (addin.sAddinPostErrorQueue) {
							// Entries requested more than MAX_EVENT_SESSION_SEC ago are dropped
							// first. The cutoff is then the earliest LoadedTo among the entries
							// that remain.
							addin.sAddinPostErrorQueue.RemoveAll (i => DateTime.UtcNow - i.DateRequested > TimeSpan.FromSeconds (MAX_EVENT_SESSION_SEC));
							if (addin.sAddinPostErrorQueue.Count > 0) {
								earliestValid = addin.sAddinPostErrorQueue.Min (i => i.LoadedTo);
							}
							else
								earliestValid = DateTimeHelper.Normalize (DateTime.UtcNow, TimeSpan.FromSeconds (600));
						}
					}
					
					lock (addin.Entities) {
						int firstDataIndex = addin.Entities.SampleSets.ClearDomain (earliestValid);
						if (firstDataIndex < 0) {
							// A negative result is complemented and then reduced by one. For
							// example, -4 gives 3 - 1 = 2, the entry before that position. The
							// early return skips the device cleanup, but the finally block still
							// releases the monitor.
							firstDataIndex = ~firstDataIndex - 1;
							if (firstDataIndex == addin.Entities.SampleSets.Count)
								return;
						}
						if (firstDataIndex > -1) {
							var ptr = firstDataIndex;
							// The index walks back while the entry has DbID 0 or is not complete,
							// stopping at index 0. BuildSelection then receives 0 and the index
							// where the walk stopped.
							while (ptr > 0 && (addin.Entities.SampleSets.RemoveNode [ptr].DbID == 0 || !addin.Entities.SampleSets.RemoveNode [ptr].IsComplete))
								ptr--;
							
							addin.Entities.SampleSets.BuildSelection (0, ptr);
						}
        
						// Delete Devices Without InfoItemS.
						lock (addin.buildLightList) {
							// A device with a nonzero DbID is kept only if some sample set's
							// QuoteDirectory is that same device, or if it appears in
							// buildLightList. Any other device is passed to ViewOutline.
							foreach (var device in addin.Entities.Routes.PublishAssembly.ToLazyList ()) {
								if (device.DbID == 0)
									continue;
								
								bool hasCached = false;
								foreach (var item2 in addin.Entities.SampleSets.RemoveNode) {
									if (device == item2.QuoteDirectory) {
										hasCached = true;
										break;
									}
								}
								if (!hasCached) {
									foreach (var item in addin.buildLightList) {
										if (device == item) {
											hasCached = true;
											break;
										}
									}
								}
								if (!hasCached && device.DbID != 0)
									addin.Entities.Routes.ViewOutline (device);
							}
						}
					}
				} finally {
					// This releases the TryEnter from above. The nested lock statements have each
					// already exited, so the monitor count goes back to zero.
					Monitor.Exit (addin.Entities);
				}
			} catch (Exception ex) {
				// An exception from one addin is reported here, and Run then continues with the
				// next addin.
				mErrorCallback (ex);
			}
		}
		
		private const double MAX_TRIAL_SESSIONS = 30;
		/// <summary>
		/// Age in seconds after which a queued request is discarded in non-Free mode.
		/// </summary>
		private const double MAX_EVENT_SESSION_SEC = 120;
		private const double MICUEVENT_RETRY_SEC = 600;
		
		readonly AutoResetEvent mWaitHandle;
		/// <summary>
		/// Cancelling this token ends Run, at the latest after the current 30-second wait finishes.
		/// </summary>
		readonly CancellationTokenSource mToken;
		readonly Action<Exception> mErrorCallback;
		readonly Func<LicenseStatusMode> mLicenseStatusCallback;
		readonly Func<ComponentConverter[]> mGetAllAddins;
		readonly Task mTask;
	}
}
