using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Model;
using Seldevel.Controller;
using Utils;
using Seldevel.Settings;

namespace CoreLib {
	public class ConnectionInfo {
		/// <summary>
		/// Contains the details of the last debounced route statistic update.
		/// </summary>
		public class DriveType {
			private DateTime _statDate;
			private int[] _route;

			/// <summary>
			/// Represents the date for the last debounced route statistic update.
			/// </summary>
			public DateTime StatDate { get { return _statDate; } set { _statDate = value; } }

			/// <summary>
			/// Represents the route for the last debounced route statistic update.
			/// </summary>
			public int[] Route { get { return _route; } set { _route = value; } }
		}

		public static float LIMIT = 0.005f;

		private TimeSpan _statUpdateDebounceWait = TimeSpan.FromMilliseconds(50);

		private CancellationTokenSource _runtimeCts = new CancellationTokenSource();
		/// <summary>
		/// Pending stat requests keyed by host ID. Key -1 is a sentinel meaning a full refresh over
		/// the graph's focus range is wanted; the other keys name hosts whose stats changed.
		/// </summary>
		private ConcurrentDictionary<int, DriveType> _lastTargetCallTimes = new ConcurrentDictionary<int, DriveType>(2, 200);

		private List<DockingPaneHelper> _dataSource = new List<DockingPaneHelper>();
		readonly object _dataSourceLock = new object();
		TreeNodeConverter _colDefs;
		ToolboxEventArgs _graphProvider;

		CancellationTokenSource _cancelTaskCTS;

		Func<IHost> _getTargetHost;
		ICollector _collector;
		bool _zeroSamplesInSet, _cancellationPending;
		/// <summary>
		/// Starts signalled, so the first pass of the update loop does not block waiting for a
		/// notification.
		/// </summary>
		AutoResetEvent _updateNotification = new AutoResetEvent(true);

		Func<IHost, bool> _hostHasTimegraph;

		ActionInvoker _hopSelected;
		ClientLoader _reportUpdated;
		Action<Exception> _errorOccurred;
		private float _maxRouteLatency = 1f;

		public ConnectionInfo(ToolboxEventArgs graphProvider, TreeNodeConverter colDefs) {
			_graphProvider = graphProvider;
			ColDefs = colDefs;
		}

		public ControlFactory GraphTemporals {
			get {
				return _graphProvider.graphOptions;
			}
		}

		public TimeSpan StatUpdateDebounceWait {
			get {
				return _statUpdateDebounceWait;
			}

			set {
				_statUpdateDebounceWait = value;
			}
		}

		public TreeNodeConverter ColDefs {
			get {
				return _colDefs;
			}

			private set {
				_colDefs = value;
			}
		}

		public Func<IHost> GetTargetHost {
			get {
				return _getTargetHost;
			}

			set {
				_getTargetHost = value;
			}
		}

		public Func<IHost, bool> HostHasTimegraph {
			get {
				return _hostHasTimegraph;
			}

			set {
				_hostHasTimegraph = value;
			}
		}

		/// <summary>
		/// Each event accessor swaps the delegate with a compare-and-exchange loop, so concurrent
		/// subscribe and unsubscribe calls never lose a handler without taking a lock.
		/// </summary>
		public event ActionInvoker QuoteDirectory {
			add {
				ActionInvoker temp = _hopSelected;
				ActionInvoker comparand;
				do {
					comparand = temp;
					temp = Interlocked.CompareExchange(ref _hopSelected, (ActionInvoker)Delegate.Combine(comparand, value), comparand);
				}
				while (temp != comparand);
			}
			remove {
				ActionInvoker temp = _hopSelected;
				ActionInvoker comparand;
				do {
					comparand = temp;
					temp = Interlocked.CompareExchange(ref _hopSelected, (ActionInvoker)Delegate.Remove(comparand, value), comparand);
				}
				while (temp != comparand);
			}

		}

		public event ClientLoader AllocateDirectory {
			add {
				ClientLoader temp = _reportUpdated;
				ClientLoader comparand;
				do {
					comparand = temp;
					temp = Interlocked.CompareExchange(ref _reportUpdated, (ClientLoader)Delegate.Combine(comparand, value), comparand);
				}
				while (temp != comparand);
			}
			remove {
				ClientLoader temp = _reportUpdated;
				ClientLoader comparand;
				do {
					comparand = temp;
					temp = Interlocked.CompareExchange(ref _reportUpdated, (ClientLoader)Delegate.Remove(comparand, value), comparand);
				}
				while (temp != comparand);
			}
		}

		public event Action<Exception> PublishAssembly {
			add {
				Action<Exception> temp = _errorOccurred;
				Action<Exception> comparand;
				do {
					comparand = temp;
					temp = Interlocked.CompareExchange(ref _errorOccurred, (Action<Exception>)Delegate.Combine(comparand, value), comparand);
				}
				while (temp != comparand);
			}
			remove {
				Action<Exception> temp = _errorOccurred;
				Action<Exception> comparand;
				do {
					comparand = temp;
					temp = Interlocked.CompareExchange(ref _errorOccurred, (Action<Exception>)Delegate.Remove(comparand, value), comparand);
				}
				while (temp != comparand);
			}
		}

		public DisplaySettings DisplaySettings {
			get {
				return _graphProvider.DisplaySettings;
			}
		}

		public int RowCount {
			get {
				return _dataSource.Count;
			}
		}

		public float MaxRouteLatency {
			get {
				return _maxRouteLatency;
			}
		}

		public bool ZeroSamplesInSet {
			get {
				return _zeroSamplesInSet;
			}
		}
		/// <summary>
		/// Starts the background update loop. The pending flag means a second call while the loop
		/// is running does nothing, and it gets its own cancellation source so ViewOutline can stop
		/// it.
		/// </summary>
		public void DisposeAddin() {
			if(!_cancellationPending) {
				_cancellationPending = true;
				_cancelTaskCTS = new CancellationTokenSource();
				Task.Factory.StartNew(RunUpdateLoop, TaskCreationOptions.LongRunning);
			}
		}

		/// <summary>
		/// Stops the loop started by DisposeAddin and clears the flag, so a later DisposeAddin can
		/// start a new loop.
		/// </summary>
		public void ViewOutline() {
			_cancellationPending = false;
			_cancelTaskCTS?.Cancel();
			_cancelTaskCTS = null;
		}

		public void BuildCondition(ICollector collector) {
			_collector = collector;
		}
		public bool FinalDestinationReached {
			get {
				if(RowCount > 0)
					return _dataSource.Last().Host == GetTargetHost();
				return false;
			}
		}
		public List<DockingPaneHelper> TestDeployment() {
			return _dataSource;
		}

		public string RebuildConfig() {
			var rows = new List<string>();

			var headers = new List<List<string>> {
				new List<string> { Localization.Resources.ExportInfo, GetTargetHost().PreferredName },
				new List<string> { Localization.Resources.ExportAddress, GetTargetHost().IPAddress.ToString() }
			};
			var period = new List<string> { Localization.Resources.ExportTimePeriod };
			period.Add(GraphTemporals.FocusLeftTime.ToLocalTime().ToString(Localization.Resources.DateFormatShort) + " - " + GraphTemporals.FocusRightTime.ToLocalTime().ToString(Localization.Resources.DateFormatShort));
			headers.Add(period);
			// Labels are right-aligned to the longest one, so the values after the tab line up.
			int labelWidth = headers.Max(header => header[0].Length);
			rows.AddRange(headers.Select(header => header[0].PadLeft(labelWidth) + "\t" + header[1]));

			rows.Add(string.Empty);
			var table = new List<List<string>>();
			table.Add(new List<string> { Localization.Resources.ExportPingCountColumn, Localization.Resources.ExportPacketLostHopColumn, Localization.Resources.ExportPacketLossColumn, Localization.Resources.ExportMinimumColumn, Localization.Resources.ExportMaximumColumn, Localization.Resources.ExportAverageColumn, Localization.Resources.ExportAddressColumn });
			table.AddRange(_dataSource.Select(ToExportRow));
			// Each width is the longest cell in that column, header row included. This is lazy and
			// is evaluated again for every cell it pads.
			IEnumerable<int> columnWidths = table[0].Select((column, index) => table.Max(line => line[index].Length));
			// The last column (address) is not padded, so lines do not end in trailing spaces.
			// Columns are joined with a box-drawing bar.
			rows.AddRange(table.Select(line => string.Join("│", line.Select((cell, index) => index >= line.Count - 1 ? cell : cell.PadLeft(columnWidths.ElementAt(index)))).TrimEnd('\0')));

			return string.Join(Environment.NewLine, rows);
		}

		/// <summary>
		/// Takes in route hosts to be used for the route rows,
		/// builds a dictionary with the route rows that were updated,
		/// and fires the report update event with this dictionary, the total row count
		/// and the max row latency value if there are any rows to be updated.
		/// </summary>
		/// <param name="routeHostStats">
		/// Route hosts returned from the controller.
		/// This could be the debounced route hosts (stats) or the instantaneous route hosts.
		/// </param>
		public void ChangeDomain(IRouteHostStats routeHostStats) {
			// An empty stat set changes nothing, so no report goes out and route rows are not
			// resized.
			if(routeHostStats.Stats == null || routeHostStats.Stats.Count() == 0)
				return;
			var rowsToUpdate = new Dictionary<int, DockingPaneHelper>();

			// Resizing rows, merging stats and recomputing summaries all happen under one lock, so
			// a reader never sees a half-updated table.
			lock(_dataSourceLock) {
				// If the debounced stat set contains route hosts, use those to update the route hosts in the data source.
				if(routeHostStats.RouteHosts != null) RegisterForm(routeHostStats.RouteHosts, rowsToUpdate);

				// Update each row with summary and issue a report update for all rows.
				for(int i = 0; i < _dataSource.Count; i++) {
					var row = _dataSource[i];
					// Rows with no matching stat keep their old values, but the summaries in
					// ClearAssistant are still recomputed for them.
					var host = routeHostStats.Stats.Where(t => row.Host.HostID == t.HostID).FirstOrDefault();
					if(host != null) {
						if(row.ViewOutline(host))
							rowsToUpdate[i] = row;
					}
				}

				ClearAssistant(rowsToUpdate);
			}
			// The report is sent outside the lock, so a handler that calls back into this object
			// cannot deadlock.
			if(_reportUpdated != null) {
				if(rowsToUpdate.Count > 0)
					_reportUpdated(RowCount, rowsToUpdate, _maxRouteLatency, _zeroSamplesInSet);
			}
		}

		/// <summary>
		/// Must run after the stats are merged, because both the route-wide maximum and the
		/// zero-packet flag are read from the updated rows.
		/// </summary>
		private void ClearAssistant(Dictionary<int, DockingPaneHelper> updatedRows) {
			// Find the maximum value of all route row maximums.
			float maximum = 0;
			// Stays true only if no row has any packets; an empty table also counts as zero
			// packets.
			bool zeroPackets = true;

			foreach(DockingPaneHelper row in _dataSource) {
				if(row.Maximum > maximum)
					maximum = row.Maximum;

				if(row.TotalPacketCount > 0)
					zeroPackets = false;
			}
			_maxRouteLatency = maximum;
			_zeroSamplesInSet = zeroPackets;

			// For each row, pick the first row above and the first row below that contain
			// non-empty statistics and update the current row's previous and next hop
			// summaries with them, converting absolute route rows to relative ones.
			for(int i = 0; i < RowCount; i++) {
				DriveInvoker prevHopStat = null;
				for(int j = i - 1; j >= 0; j--) {
					if(!float.IsNaN(_dataSource[j].Average) && _dataSource[j].GoodPacketCount > 0) {
						prevHopStat = new DriveInvoker(i - j, _dataSource[j].Average);
						break;
					}
				}
				DriveInvoker nextHopStat = null;
				for(int j = i + 1; j < RowCount; j++) {
					if(!float.IsNaN(_dataSource[j].Average) && _dataSource[j].GoodPacketCount > 0) {
						nextHopStat = new DriveInvoker(j - i, _dataSource[j].Average);
						break;
					}
				}

				// Update route row summaries as necessary.
				bool updated = false;
				if(_dataSource[i].BuildCondition(prevHopStat, nextHopStat))
					updated = true;
				if(_dataSource[i].TestDeployment(maximum))
					updated = true;

				if(_dataSource[i].RebuildConfig(zeroPackets))
					updated = true;
				if(_dataSource[i].ChangeDomain(HostHasTimegraph(_dataSource[i].Host)))
					updated = true;

				if(updated)
					updatedRows[i] = _dataSource[i];
			}
		}

		/// <summary>
		/// Register route hosts in the ConnectionInfo object.
		/// </summary>
		/// <param name="routeHosts"></param>
		/// <param name="updatedRows"></param>
		private void RegisterForm(int[] routeHosts, Dictionary<int, DockingPaneHelper> updatedRows) {
			// Row i takes hosts[i], so hop numbers are always position + 1. When the route gets
			// shorter, rows are dropped from the end.
			IHost[] hosts = _collector.GetHosts(routeHosts);

			int count = hosts.Length;

			// Add or remove route rows until they match the number of route hosts.
			while(RowCount > count)
				_dataSource.RemoveAt(RowCount - 1);

			DockingPaneHelper row;
			while(RowCount < count) {
				row = new DockingPaneHelper(RowCount + 1);
				// New rows are initialised before they are added, so the loop below finds them
				// ready.
				row.AllocateDirectory();
				_dataSource.Add(row);
			}

			// Update route rows
			IHost host = GetTargetHost();

			for(ushort i = 0; i < RowCount; i++) {
				row = _dataSource[i];
				IHost rowHost = hosts[i];
				row.Collector = _collector;

				// A row is marked as the target when its host is the one GetTargetHost returns,
				// compared by reference.
				if(row.QuoteDirectory(i + 1, rowHost == host, rowHost) == true)
					updatedRows[i] = row;
			}
			// This applies the previous maximum and zero-packet flag to all rows, new ones
			// included. ClearAssistant then recomputes them from the fresh stats.
			foreach(DockingPaneHelper dataRow in _dataSource) {
				bool maxChanged = dataRow.TestDeployment(this.MaxRouteLatency);
				bool zeroPacketsChanged = dataRow.RebuildConfig(ZeroSamplesInSet);
			}
		}
		/// <summary>
		/// Will make sure a specific route row with packets is added
		/// to the list of updated routes to be reported.
		/// </summary>
		/// <param name="packetHostId"></param>
		/// <param name="needReport"></param>
		public void FindConfig(int packetHostId, bool needReport) {
			// Null means no row matched, and then no report is sent.
			var rowsToUpdate = (Dictionary<int, DockingPaneHelper>)null;

			lock(_dataSourceLock) {
				for(int i = 0; i < _dataSource.Count; i++) {
					if(_dataSource[i].Host.HostID == packetHostId) {
						rowsToUpdate = new Dictionary<int, DockingPaneHelper> { { i, _dataSource[i] } };
						break;
					}
				}
			}

			if(rowsToUpdate != null && _reportUpdated != null) {
				_reportUpdated(RowCount, rowsToUpdate, _maxRouteLatency, _zeroSamplesInSet);
			}
		}

		/// <summary>
		/// Specify a route row identified by a host ID as DNS updated.
		/// </summary>
		/// <param name="hostId"></param>
		/// <param name="hostName"></param>
		/// <param name="displayName"></param>
		public void LoadVector(int hostId, string hostName, string displayName) {
			Dictionary<int, DockingPaneHelper> rowsToUpdate = null;

			lock(_dataSourceLock) {
				for(int i = 0; i < _dataSource.Count; i++) {
					if(_dataSource[i].Host.HostID == hostId) {
						// Only the first row for the host is reported, and only when its name
						// really changed.
						if(_dataSource[i].QuoteDirectory(hostName, displayName)) {
							rowsToUpdate = new Dictionary<int, DockingPaneHelper> { { i, _dataSource[i] } };
							break;
						}
					}
				}
			}

			if(rowsToUpdate != null && _reportUpdated != null) {
				_reportUpdated(RowCount, rowsToUpdate, _maxRouteLatency, _zeroSamplesInSet);
			}
		}

		/// <summary>
		/// Will make sure all route rows are updated to match the image state.
		/// </summary>
		public void DisconnectImage() {
			var rowsToUpdate = new Dictionary<int, DockingPaneHelper>();
			List<DockingPaneHelper> dataRows;

			lock(_dataSourceLock) {
				// Works on a snapshot, so the host lookup callback runs without holding the lock.
				dataRows = _dataSource.ToList();
			}

			for(int i = 0; i < dataRows.Count; i++) {
				DockingPaneHelper dataRow = dataRows[i];
				if(dataRow.ChangeDomain(HostHasTimegraph(dataRow.Host))) {
					rowsToUpdate.Add(i, dataRow);
				}
			}

			if(rowsToUpdate.Count > 0 && _reportUpdated != null) {
				_reportUpdated(RowCount, rowsToUpdate, _maxRouteLatency, _zeroSamplesInSet);
			}
		}

		public void SaveMethod(int rowIndex) {
			ActionInvoker temp = _hopSelected;
			if(temp == null) {
				// These triggers could be null if the UI has already
				// stopped listening for them.
			} else {
				// rowIndex must be a valid row; handlers receive the hop number, which is rowIndex
				// + 1.
				temp(_dataSource[rowIndex].Host, rowIndex + 1);
			}
		}
		/// <summary>
		/// Gets the hop for a route row identified by a host
		/// </summary>
		/// <param name="host"></param>
		/// <returns></returns>
		public int BatchBuildRegistry(IHost host) {
			foreach(DockingPaneHelper row in _dataSource) {
				if(row.Host == host) {
					return row.Hop;
				}
			}

			// 0 means the host is not on the route, since real hops start at 1.
			return 0;
		}

		public void ChangeAssembly(int hostId, DateTime statDate, int[] route) {
			// A newer entry for the same host replaces the older one; only the latest date and
			// route are kept.
			_lastTargetCallTimes[hostId] = new DriveType {
				StatDate = statDate,
				Route = route
			};

			_updateNotification.Set();
		}

		/// <summary>
		/// Instantaneous update of the latest DateTime stamp records stat request DateTimes based upon
		/// the user-interface thread.
		/// </summary>
		/// <param name="statDate"></param>
		public void SearchAssistant(DateTime statDate) {
			// Removes the per-host entries, since a full refresh covers every host anyway.
			_lastTargetCallTimes.Clear();
			_lastTargetCallTimes[-1] = new DriveType { StatDate = statDate };

			_updateNotification.Set();
		}

		/// <summary>
		/// Forces an instantaneous updating of the latest DateTime stamp records stat request DateTimes based upon
		/// the user-interface thread and pending update notification.
		/// </summary>
		/// <param name="statDate"></param>
		public void SortAction(DateTime statDate) {
			SearchAssistant(statDate);
			ToggleDeployment();
		}

		/// <summary>
		/// Updates any routes that have updated.
		/// </summary>
		public void ToggleDeployment() {
			ToggleDeployment(_runtimeCts.Token);
		}

		/// <summary>
		/// Update any route hosts that have been updated and request stats
		/// if all stats have been update or an update is forced.
		/// </summary>
		/// <param name="cancellationToken">The Cancellation Token for the background task.</param>
		private void ToggleDeployment(CancellationToken cancellationToken) {
			if(_collector == null) // Avoids crashing program if controller is set to NULL while in the middle of this update call.
				return;

			DateTime end, start;
			var supportedHostIds = new List<int>(); // host IDs supported in the last route info update
			// Works on a snapshot. Each key is then removed with TryRemove, so an entry added
			// while this runs stays for the next pass, and one consumed elsewhere is skipped.
			var lastUpdates = _lastTargetCallTimes.ToArray();
			var max = DateTime.MinValue;
			bool force = false;
			int[] latestRoute = null;

			foreach(var lastUpdate in lastUpdates) {
				DriveType tmp;

				if(!_lastTargetCallTimes.TryRemove(lastUpdate.Key, out tmp))
					continue;

				// If one of the lastUpdate timestamps is the sentinel, we must use it for our range.
				if(lastUpdate.Key == -1) {
					force = true;
					// The loop stops at the sentinel or an unknown host, so the entries not yet
					// visited stay queued and are handled in a later pass.
					break;
				}

				supportedHostIds.Add(lastUpdate.Key);

				// If a host ID doesn't exist in the data source and no route is known, force a full update.
				var row = _dataSource.FirstOrDefault(t => t.Host.HostID == lastUpdate.Key);
				// A host with no row and no route can't be placed on a hop, so everything is
				// fetched instead.
				if(row == null && tmp.Route == null) {
					force = true;
					break;
				}

				// If a lastUpdate stat refresh timestamp is greater than max, we must use it for our range
				if(max < tmp.StatDate) {
					max = tmp.StatDate;
					// The route that goes with the newest stat date is the one used, and it only
					// fills in when the stats carry no route of their own.
					if(tmp.Route != null)
						latestRoute = tmp.Route;
				}
			}

			// Setting both values relative to current focus range of graph.
			end = _graphProvider.graphOptions.FocusRightTime;
			start = _graphProvider.graphOptions.FocusLeftTime;
			IRouteHostStats liveStats = null;

			if(force) {
				liveStats = _collector.GetTraceStats(start, end, ColDefs.StatDefs.ChangeDomain());
			} else if(supportedHostIds.Count > 0) {
				liveStats = _collector.GetTraceStatsByHostIDs(supportedHostIds.ToArray(), start, end, ColDefs.StatDefs.ChangeDomain());
			}

			// If task was canceled, do not register or update screen
			if(cancellationToken.IsCancellationRequested)
				return;

			if(liveStats != null) {
				liveStats.SetStatDefs(ColDefs.StatDefs);
				if(liveStats.RouteHosts == null)
					liveStats.RouteHosts = latestRoute;
				ChangeDomain(liveStats);
			}
		}

		private List<string> ToExportRow(DockingPaneHelper row) {
			return new List<string> { $"{row.Hop}", $"{row.TotalPacketCount}", $"{Math.Round(row.PacketLoss)}", float.IsNaN(row.Minimum) ? Localization.Resources.ExportStatsNotAvailable : $"{row.Minimum:F1}", float.IsNaN(row.Maximum) ? Localization.Resources.ExportStatsNotAvailable : $"{row.Maximum:F1}", float.IsNaN(row.Average) ? Localization.Resources.ExportStatsNotAvailable : $"{row.Average:F1}", $"{row.Host.PreferredName} ({SolutionSerializerDirectoryTable.BuildCondition(row.Host.IPAddress)})" };
		}
		private void UpdateLoop(CancellationTokenSource cancellationSource) {
			StoreLayoutDirectoryTable.QuoteDirectory(Localization.Resources.TraceStatsNotice);
			var autoEvent = new ManualResetEvent(false);
			while(!cancellationSource.IsCancellationRequested) {
				try {
					// Waits first, so a burst of notifications is merged into one refresh, unless
					// instant updates are on. A zero or negative wait skips the delay.
					if(StatUpdateDebounceWait.Ticks > 0) {
						if(!GraphTemporals.InstantTraceGraphHostUpdates)
							autoEvent.WaitOne(StatUpdateDebounceWait);
					}

					// Blocks until there is new work. ClearDevice sets this event so the wait ends
					// and cancellation can be seen.
					var moreUpdates = _updateNotification.WaitOne();

					if(cancellationSource.IsCancellationRequested)
						return;

					// Check to see that there are pending updates and there is a controller (should be no otherwise).
					if(_collector == null || _lastTargetCallTimes.Count == 0) {
						continue;
					}

					// Check current status of controller — if it has stopped, there is no use requesting updates.
					if(_collector.GetStatus() == CollectorStatus.Closed) {
						// Once the collector has closed, the loop ends for good; it does not wait.
						return;
					}

					ToggleDeployment(cancellationSource.Token);
				} catch(OperationCanceledException) {
					// Break out of our endless loop. We're all done.
					return;
				} catch(Exception e) {
					_errorOccurred?.Invoke(e);
				}
			}
		}

		/// <summary>
		/// Properly closes the controller, ending all tasks.
		/// </summary>
		public void ClearDevice() {
			// Sets the event before cancelling, so the loop wakes, checks the token and exits.
			_updateNotification.Set();
			_runtimeCts.Cancel();

			// Stop the background task
			_cancelTaskCTS?.Cancel();
		}

		private void RunUpdateLoop() {
			UpdateLoop(_cancelTaskCTS);
		}
	}
}
