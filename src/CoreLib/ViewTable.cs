/*
 * Keeps a table of host rows, each keyed by collector and host ID, in step with a summary model,
 * and passes row changes and statistics refreshes on to a UI render queue. Summary events such as
 * host added or removed, IP, configuration or status changes and trace hops update rows and raise
 * the item-changed event. After SortAction has run, that event fills pendingChanges, which
 * CleanVector drains on the render queue, with at most one drain scheduled at a time. Stats
 * refreshes are requested by putting a host, or the refresh-all key, into pendingHostUpdates and
 * setting updateSignal; the loop started by SearchAssistant then runs CloneMenuItem, which fetches
 * stats, updates rows and re-sorts. Dispose cancels and signals that loop, then unsubscribes from
 * the summary.
 */
namespace CoreLib
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using System.Threading.Tasks;

	using Seldevel.Controller;
	using Seldevel.Licensing;
	using Seldevel.Model;
	using Seldevel.Settings;

	using Utils;

	using Task = System.Threading.Tasks.Task;

	public class ViewTable : ToolboxEventArgs
	{
		/// <summary>
		/// Scheduler signature supplied to SortAction; this class hands it either CleanVector or a
		/// lambda that applies a single DialogSettings change.
		/// </summary>
		public delegate void StreamSet(Action scheduleActionInRenderQueue);
		public delegate void BitmapStack(DialogSettings summaryItemChange);
		public delegate void SymbolFactory(DialogSettings itemChange);

		private AssistantContext sortChangedHandlers;

		/// <summary>
		/// Subscriptions use a compare-exchange loop instead of a lock: if another thread swapped
		/// the handler list between the read and the exchange, the loop retries on the newer list
		/// so no add or remove is lost. ReduceMenuItem raises this with this view as the argument.
		/// </summary>
		public event AssistantContext ChangeDomain
		{
			add
			{
				AssistantContext oldHandler;
				AssistantContext currentHandler = this.sortChangedHandlers;
				do
				{
					oldHandler = currentHandler;
					AssistantContext newHandler = (AssistantContext)Delegate.Combine(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.sortChangedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}

			remove
			{
				AssistantContext oldHandler;
				AssistantContext currentHandler = this.sortChangedHandlers;
				do
				{
					oldHandler = currentHandler;
					AssistantContext newHandler = (AssistantContext)Delegate.Remove(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.sortChangedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}
		}

		/// <summary>
		/// Result of the table's SaveMethod over every row's PaneHelper.Maximum, recomputed after
		/// each stats pass in CloneMenuItem; CheckAssistant compares rows against it.
		/// </summary>
		public float ka;

		private string configurationId;

		/// <summary>
		/// Cancelled only by Dispose; the stats loop checks it after each wake-up, and
		/// CloneMenuItem checks it between hosts.
		/// </summary>
		private CancellationTokenSource cancellation = new CancellationTokenSource();
		/// <summary>
		/// Hosts waiting for a stats refresh, keyed by UniqueID so a host queued twice is fetched
		/// once; an entry under refreshAllKey with a null value means every row.
		/// </summary>
		private ConcurrentDictionary<string, WindowToken> pendingHostUpdates = new ConcurrentDictionary<string, WindowToken>();

		/// <summary>
		/// Random GUID so the refresh-all entry does not share a key with any host's UniqueID.
		/// </summary>
		private string refreshAllKey = Guid.NewGuid().ToString();
		/// <summary>
		/// Auto-reset: one Set wakes the loop once, and several Sets before the loop waits collapse
		/// into a single wake-up, so bursts of requests are handled in one batch.
		/// </summary>
		private AutoResetEvent updateSignal = new AutoResetEvent(false);
		/// <summary>
		/// Pause taken before each wait in RegisterPage; zero or negative skips it.
		/// </summary>
		private TimeSpan statUpdateDebounceWait = TimeSpan.FromMilliseconds(50);
		/// <summary>
		/// All host rows; every lookup, removal and sort goes through its predicate-based methods.
		/// </summary>
		private ProcessStreamDirectoryTable<WindowToken> hostsTable = new ProcessStreamDirectoryTable<WindowToken>();

		/// <summary>
		/// ColDefs is built from the default definitions before any host is loaded, and the summary
		/// subscriptions are made only after the optional load has started.
		/// </summary>
		public ViewTable(IPingServer pingServer,
			ISummary summary,
			DisplaySettings displaySettings,
			GeneralSettings generalSettings,
			TreeNodeConverter defaultColDefs,
			LicenseStatusMode effectiveMode,
			bool initializeHosts = false) : base(pingServer, displaySettings, generalSettings)
		{
			this.hp = pingServer;
			this.summary = summary;
			this.EffectiveMode = effectiveMode;
			this.configurationId = this.summary.ConfigurationID;

			this.ColDefs = defaultColDefs.PublishAssembly();
			this.DefaultColDefs = defaultColDefs;

			if (initializeHosts)
			{
				// Not awaited: the constructor returns while hosts are still loading, and load
				// errors are passed to RebuildConfig.
				this.UpdateNetwork();
			}

			this.TgvmCollection = new MenuInfo(pingServer, this, true, this.EffectiveMode);
			this.TgvmCollection.kz = this.ClearDevice;
			this.TgvmCollection.DisposeAddin += this.RebuildConfig;
			this.TgvmCollection.AllocateDirectory += this.ChangePath;

			// All seven summary subscriptions below are removed again in Dispose.
			this.summary.TraceHopEvent += this.GeneratePath;
			this.summary.HostNameResolved += this.DeleteOptions;
			this.summary.TargetHostChanged += this.ChangeAssembly;
			this.summary.SummaryChanged += this.DetachDevice;
			this.summary.SummaryRenamed += this.ClearDomain;
			this.summary.CollectorConfigurationChanged += this.ReplacePlugin;
			this.summary.CollectorStatusChanged += this.BuildSelection;

			this.ho.ChangeDomain += this.RemoveNode;
			this.ho.PublishAssembly += this.CloseCondition;
			this.ho.TestDeployment += this.ConnectDevice;
		}

		/// <summary>
		/// Read on every loop iteration, so a new value applies from the next wait.
		/// </summary>
		public TimeSpan StatUpdateDebounceWait
		{
			get
			{
				return this.statUpdateDebounceWait;
			}

			set
			{
				this.statUpdateDebounceWait = value;
			}
		}

		/// <summary>
		/// Null until SortAction creates it; ToggleDeployment enqueues item changes and CleanVector
		/// dequeues them on the render queue.
		/// </summary>
		private ConcurrentQueue<DialogSettings> pendingChanges;

		private Action afterChangesApplied;

		/// <summary>
		/// 0 or 1, switched with Interlocked so that only one CleanVector is waiting on the render
		/// queue at a time.
		/// </summary>
		private int renderScheduled;

		/// <summary>
		/// Set by SearchAssistant so the stats loop can be started only once.
		/// </summary>
		private bool started;

		private SymbolFactory itemChangedHandlers;

		/// <summary>
		/// Uses the same lock-free subscription as ChangeDomain; SortAction subscribes
		/// ToggleDeployment here, so every raised item change also reaches the render queue.
		/// </summary>
		public event ViewTable.SymbolFactory LoadVector
		{
			add
			{
				ViewTable.SymbolFactory oldHandler;
				ViewTable.SymbolFactory currentHandler = this.itemChangedHandlers;
				do
				{
					oldHandler = currentHandler;
					ViewTable.SymbolFactory newHandler = (ViewTable.SymbolFactory)Delegate.Combine(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.itemChangedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}

			remove
			{
				ViewTable.SymbolFactory oldHandler;
				ViewTable.SymbolFactory currentHandler = this.itemChangedHandlers;
				do
				{
					oldHandler = currentHandler;
					ViewTable.SymbolFactory newHandler = (ViewTable.SymbolFactory)Delegate.Remove(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.itemChangedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}
		}

		private ViewTable.StreamSet scheduleInRenderQueue;

		private ViewTable.BitmapStack applyItemChange;

		/// <summary>
		/// Wraps the list from the table's QuoteDirectory so callers cannot add or remove through
		/// the returned collection.
		/// </summary>
		public ReadOnlyCollection<WindowToken> ClearAssistant()
		{
			return this.hostsTable.QuoteDirectory().AsReadOnly();
		}

		public bool RegisterForm(out int count)
		{
			return this.hostsTable.ViewOutline(r => r.Count, out count);
		}

		/// <summary>
		/// True when the table's RebuildConfig finds a row for a predicate that accepts every row,
		/// i.e. the table is not empty.
		/// </summary>
		public bool HasItems
		{
			get
			{
				return this.hostsTable.RebuildConfig(r => true) != null;
			}
		}

		public bool HasSentinelRows
		{
			get
			{
				// The null-conditional guards null rows; the same any-match call as
				// UnregisterCondition, here testing for a non-empty SentinelName.
				return this.hostsTable.ClearAssistant(r => !string.IsNullOrEmpty(r?.PaneHelper.SentinelName));
			}
		}

		public bool FindConfig()
		{
			return this.summary.AnyRequireEntireDataAggregation();
		}

		public override string QuoteDirectory()
		{
			return this.configurationId;
		}

		/// <summary>
		/// async void, so callers cannot await it. The field is set before the summary call, so
		/// QuoteDirectory returns the new ID even if SetConfigIDAsync fails; cancellation is
		/// ignored and other errors go to RebuildConfig.
		/// </summary>
		public override async void AllocateDirectory(string configurationID)
		{
			try
			{
				this.configurationId = configurationID;
				await this.summary.SetConfigIDAsync(configurationID).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception e)
			{
				this.RebuildConfig(e);
			}
		}

		private TimeSpan storedTimeSpan;

		public override TimeSpan PublishAssembly()
		{
			return this.storedTimeSpan;
		}

		public override void DisposeAddin(TimeSpan timeSpan)
		{
			this.storedTimeSpan = timeSpan;
		}

		private AssemblyEditor summaryRenamedHandlers;

		/// <summary>
		/// Raised by ClearDomain with the summary's rename arguments.
		/// </summary>
		public event AssemblyEditor DisconnectImage
		{
			add
			{
				AssemblyEditor oldHandler;
				AssemblyEditor currentHandler = this.summaryRenamedHandlers;
				do
				{
					oldHandler = currentHandler;
					AssemblyEditor newHandler = (AssemblyEditor)Delegate.Combine(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.summaryRenamedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}

			remove
			{
				AssemblyEditor oldHandler;
				AssemblyEditor currentHandler = this.summaryRenamedHandlers;
				do
				{
					oldHandler = currentHandler;
					AssemblyEditor newHandler = (AssemblyEditor)Delegate.Remove(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.summaryRenamedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}
		}

		private AspectList targetHostChangedHandlers;

		/// <summary>
		/// Raised by ChangeAssembly for every target-host change, whether or not a row matched.
		/// </summary>
		public event AspectList SaveMethod
		{
			add
			{
				AspectList oldHandler;
				AspectList currentHandler = this.targetHostChangedHandlers;
				do
				{
					oldHandler = currentHandler;
					AspectList newHandler = (AspectList)Delegate.Combine(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.targetHostChangedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}

			remove
			{
				AspectList oldHandler;
				AspectList currentHandler = this.targetHostChangedHandlers;
				do
				{
					oldHandler = currentHandler;
					AspectList newHandler = (AspectList)Delegate.Remove(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.targetHostChangedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}
		}

		private Action<Seldevel.Controller.IConfigurationChangedArgs> configurationChangedHandlers;

		/// <summary>
		/// Raised by ReplacePlugin after matching rows have taken the new configuration name.
		/// </summary>
		public event Action<Seldevel.Controller.IConfigurationChangedArgs> BatchBuildRegistry
		{
			add
			{
				Action<Seldevel.Controller.IConfigurationChangedArgs> oldHandler;
				Action<Seldevel.Controller.IConfigurationChangedArgs> currentHandler = this.configurationChangedHandlers;
				do
				{
					oldHandler = currentHandler;
					Action<Seldevel.Controller.IConfigurationChangedArgs> newHandler = (Action<Seldevel.Controller.IConfigurationChangedArgs>)Delegate.Combine(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.configurationChangedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}

			remove
			{
				Action<Seldevel.Controller.IConfigurationChangedArgs> oldHandler;
				Action<Seldevel.Controller.IConfigurationChangedArgs> currentHandler = this.configurationChangedHandlers;
				do
				{
					oldHandler = currentHandler;
					Action<Seldevel.Controller.IConfigurationChangedArgs> newHandler = (Action<Seldevel.Controller.IConfigurationChangedArgs>)Delegate.Remove(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref this.configurationChangedHandlers, newHandler, oldHandler);
				} while (currentHandler != oldHandler);
			}
		}

		private MenuInfo tgvmCollection;

		public override MenuInfo TgvmCollection
		{
			get
			{
				return this.tgvmCollection;
			}

			protected set
			{
				this.tgvmCollection = value;
			}
		}

		/// <summary>
		/// The current license status mode
		/// </summary>
		private LicenseStatusMode effectiveMode;

		/// <summary>
		/// The current license status mode for the view.
		/// </summary>
		public LicenseStatusMode EffectiveMode
		{
			get
			{
				return this.effectiveMode;
			}

			private set
			{
				this.effectiveMode = value;
			}
		}

		/// <summary>
		/// The current list sort
		/// </summary>
		private PageQueue currentSort;

		/// <summary>
		/// The current list sort
		/// </summary>
		public PageQueue CurrentSort
		{
			get
			{
				return this.currentSort;
			}

			private set
			{
				this.currentSort = value;
			}
		}

		/// <summary>
		/// Indicates whether the current sort is ascending
		/// </summary>
		private bool currentSortAscending;

		/// <summary>
		/// Indicates whether the current sort is ascending
		/// </summary>
		public bool CurrentSortAscending
		{
			get
			{
				return this.currentSortAscending;
			}

			private set
			{
				this.currentSortAscending = value;
			}
		}

		#region ISummary pass-through

		public bool IsAllTargets
		{
			get
			{
				return this.summary.IsAllTargets;
			}
		}

		/// <summary>
		/// A user friendly name
		/// </summary>
		public string Name
		{
			// Falls back to an empty string, and ignores writes, when there is no summary.
			get
			{
				if (this.summary != null)
				{
					return this.summary.Name;
				}

				return "";
			}
			set
			{
				if (this.summary != null)
				{
					this.summary.Name = value;
				}
			}
		}

		public string UniqueID
		{
			get
			{
				return this.summary.UniqueID;
			}
		}

		#endregion ISummary pass-through

		/// <summary>
		/// The model containing the trace's meta-info,
		/// </summary>
		private ISummary summary;

		/// <summary>
		/// Updates the cached IP of the matching row and, once SortAction has supplied a scheduler,
		/// applies a HostIPChanged change directly through applyItemChange rather than through
		/// pendingChanges. The args are forwarded either way.
		/// </summary>
		private void ChangeAssembly(ITargetHostChangedArgs args)
		{
			var dialogSettings = new DialogSettings();
			dialogSettings.Change = SummaryChangeType.HostIPChanged;

			// Collector IDs are compared through ProjectResolver.QuoteDirectory here, whereas
			// RebuildToolbox uses plain equality.
			var host = this.hostsTable.RebuildConfig(r => ProjectResolver.QuoteDirectory(r.CollectorID, args.CollectorID) && r.Host.HostID == args.HostID);

			if (host != null)
			{
				host.Host.IPAddress = args.IPAddress;
				dialogSettings.TargetItem = host;

				this.scheduleInRenderQueue?.Invoke(() => this.applyItemChange(dialogSettings));
			}

			this.targetHostChangedHandlers?.Invoke(args);
		}

		public void SearchAssistant()
		{
			if (this.started)
			{
				throw new Exception(SymbolList.QuoteDirectory(2615));
			}

			this.started = true;

			// LongRunning hints the scheduler to give this blocking loop its own thread instead of
			// a pool thread.
			var task = Task.Factory.StartNew(this.RegisterPage, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Callable once; a second call throws because the scheduler is already set. From this
		/// point every item change is queued and applied in batches on the render queue.
		/// </summary>
		public void SortAction(ViewTable.StreamSet scheduleInRenderQueue, ViewTable.BitmapStack applyItemChange, Action afterChangesApplied)
		{
			if (this.scheduleInRenderQueue != null)
			{
				throw new Exception(SymbolList.QuoteDirectory(2678));
			}

			this.scheduleInRenderQueue = scheduleInRenderQueue;
			this.applyItemChange = applyItemChange;
			this.afterChangesApplied = afterChangesApplied;

			// pendingChanges exists only from here on, which is why Dispose unsubscribes
			// ToggleDeployment only when it is non-null.
			this.pendingChanges = new ConcurrentQueue<DialogSettings>();

			this.LoadVector += this.ToggleDeployment;
		}

		/// <summary>
		/// Enqueues the change (CleanVector passes null only to re-trigger scheduling), then tries
		/// to flip renderScheduled from 0 to 1. Only the winner schedules CleanVector; later
		/// callers leave their change for that drain. Example: three changes raised before the
		/// render queue runs result in one CleanVector that applies all three.
		/// </summary>
		private void ToggleDeployment(DialogSettings itemChange)
		{
			if (itemChange != null)
			{
				this.pendingChanges.Enqueue(itemChange);
			}

			if (this.scheduleInRenderQueue != null)
			{
				if (Interlocked.CompareExchange(ref this.renderScheduled, 1, 0) == 0)
				{
					this.scheduleInRenderQueue?.Invoke(this.CleanVector);
				}
			}
		}

		private async void UpdateNetwork()
		{
			try
			{
				await this.RegisterMenu().ConfigureAwait(false);
			}
			catch (Exception e)
			{
				this.RebuildConfig(e);
			}
		}

		/// <summary>
		/// Hop number cached on the row, or 0 when no row matches; RebuildToolbox throws for an
		/// empty collector ID or a zero host ID.
		/// </summary>
		private int ClearDevice(IHost hostInfo, string collectorID)
		{
			var host = this.RebuildToolbox(collectorID, hostInfo.HostID);
			return host?.PaneHelper?.Hop ?? 0;
		}

		/// <summary>
		/// Acts only while no time graphs exist: Initial switches to Live, Selection turns on live
		/// scrolling, and other modes stay as they are.
		/// </summary>
		private void ChangePath(TemplateStream args)
		{
			if (!this.TgvmCollection.HasTimeGraphs)
			{
				if (this.ho.InteractionMode == ControlFactory.ToolbarQueue.Initial)
				{
					this.ho.InteractionMode = ControlFactory.ToolbarQueue.Live;
				}
				else if (this.ho.InteractionMode == ControlFactory.ToolbarQueue.Selection)
				{
					this.ho.IsLiveScrolling = true;
				}
			}
		}

		/// <summary>
		/// Initializes the host table.
		/// </summary>
		/// <returns>Task.</returns>
		public async Task RegisterMenu()
		{
			// Hosts load one at a time in summary order; each collector lookup finishes before the
			// next starts, and an exception stops the remaining hosts.
			foreach (var sessionHost in this.summary.Hosts)
			{
				await this.DetachPackage(sessionHost.CollectorID, sessionHost.HostID).ConfigureAwait(false);
			}
		}

		private void ReplacePlugin(Seldevel.Controller.IConfigurationChangedArgs args)
		{
			// Only rows whose ConfigName differs are touched, so a repeated event with the same
			// name raises no change; each updated row raises HostUpdated.
			foreach (var host in this.hostsTable.FindConfig(r => ProjectResolver.QuoteDirectory(r.CollectorID, args.CollectorID) && r.PaneHelper.ConfigName != args.ConfigurationName))
			{
				host.PaneHelper.ConfigName = args.ConfigurationName;

				this.OrderNode(host);
			}

			this.configurationChangedHandlers?.Invoke(args);
		}

		private void BuildSelection(Seldevel.Controller.ICollectorStatusEventArgs args)
		{
			// Same filter-and-update pattern as ReplacePlugin, applied to collector status; these
			// args are not forwarded.
			foreach (var host in this.hostsTable.FindConfig(r => ProjectResolver.QuoteDirectory(r.CollectorID, args.CollectorID) && r.PaneHelper.CollectorStatus != args.NewStatus))
			{
				host.PaneHelper.CollectorStatus = args.NewStatus;

				this.OrderNode(host);
			}
		}

		private void ClearDomain(string summaryUniqueID, string newName)
		{
			this.summaryRenamedHandlers?.Invoke(summaryUniqueID, newName);
		}

		private void DeleteOptions(Seldevel.Model.IHostNameResolutionArgs args)
		{
			// EnableToolbox without a stat runs only the host-info refresh, with hop number 0.
			var host = this.RebuildToolbox(args.CollectorID, args.HostID);
			if (host != null)
			{
				this.EnableToolbox(host, null);
			}
		}

		/// <summary>
		/// Decides which rows a summary change affects: HostAdded loads or creates the row,
		/// HostRemoved passes each matching row to InsertDisk, another change with a positive
		/// HostID looks up that one row, and otherwise a non-empty CollectorID selects all of its
		/// rows. Each row is raised with the original change type. Example: HostUpdated with HostID
		/// 0 and CollectorID "c1" notifies every c1 row.
		/// </summary>
		private async void DetachDevice(Seldevel.Model.ISummaryChangedEventArgs args)
		{
			try
			{
				var changedHosts = new List<WindowToken>();

				if (args.ChangeType == SummaryChangeType.HostAdded)
				{
					var addedHost = await this.DetachPackage(args.CollectorID, args.HostID).ConfigureAwait(false);
					changedHosts.Add(addedHost);
				}
				else
				{
					if (args.ChangeType == SummaryChangeType.HostRemoved)
					{
						this.hostsTable.QuoteDirectory().ForEach(r =>
						{
							if (r.Host.HostID == args.HostID && ProjectResolver.QuoteDirectory(r.CollectorID, args.CollectorID))
							{
								this.InsertDisk(r, false);
								changedHosts.Add(r);
							}
						});
					}
					else if (args.HostID > 0)
					{
						var updatedHost = this.hostsTable.RebuildConfig(r => r.Host.HostID == args.HostID && ProjectResolver.QuoteDirectory(r.CollectorID, args.CollectorID));
						if (updatedHost != null)
						{
							changedHosts.Add(updatedHost);
						}
					}
					else if (!string.IsNullOrEmpty(args.CollectorID))
					{
						changedHosts = this.hostsTable.FindConfig(r => ProjectResolver.QuoteDirectory(r.CollectorID, args.CollectorID));
					}
				}

				// Checked first so the rows are only walked when someone listens.
				if (this.itemChangedHandlers != null)
				{
					foreach (var updatedHost in changedHosts)
					{
						this.itemChangedHandlers?.Invoke(new DialogSettings() { TargetItem = updatedHost, Change = args.ChangeType });
					}
				}
			}
			catch (Exception e)
			{
				this.RebuildConfig(e);
			}
		}

		public void UnregisterComponent(string sessionID)
		{
			try
			{
				// Only cancellation is swallowed here; the row table is not changed directly.
				summary.RemoveAllHostsFromSession(sessionID);
			}
			catch (OperationCanceledException)
			{
			}
		}

		public void PublishEditor(WindowToken host)
		{
			if (host != null)
			{
				// A null host is ignored; only the summary is asked to remove the host, and this
				// table is not edited here.
				summary.RemoveHost(host.CollectorID, host.Host.HostID);
			}
		}

		private void InsertDisk(WindowToken host, bool closeCollector)
		{
			// The collector is closed only on request; the row is handed to the table's
			// TestDeployment in either case.
			if (closeCollector)
			{
				var collectorStatus = host.Collector.Close(false);
			}

			hostsTable.TestDeployment(host);
		}

		private void RemoveNode()
		{
			// Full refresh in SelectionEditing and Initial, and in Selection or Live only while
			// not live-scrolling; any other mode requests nothing.
			if (this.ho.InteractionMode == ControlFactory.ToolbarQueue.SelectionEditing ||
				this.ho.InteractionMode == ControlFactory.ToolbarQueue.Initial ||
				((this.ho.InteractionMode == ControlFactory.ToolbarQueue.Selection || this.ho.InteractionMode == ControlFactory.ToolbarQueue.Live) && !this.ho.IsLiveScrolling))
			{
				// If the refresh-all key is already queued, TryAdd does nothing, but the signal
				// still wakes the loop.
				var _ = this.pendingHostUpdates.TryAdd(this.refreshAllKey, null);
				this.updateSignal.Set();
			}
		}

		private void CloseCondition()
		{
			// Unlike RemoveNode, this requests a full refresh in every mode.
			this.pendingHostUpdates.TryAdd(this.refreshAllKey, null);
			var _ = this.updateSignal.Set();
		}

		private void ConnectDevice()
		{
			// Refreshes only while live-scrolling, the case RemoveNode skips for Selection and
			// Live.
			if (this.ho.IsLiveScrolling)
			{
				var _ = this.pendingHostUpdates.TryAdd(this.refreshAllKey, null);
				var __ = this.updateSignal.Set();
			}
		}

		private void GeneratePath(ITraceEventArgs args)
		{
			// HostID 0 is skipped because RebuildToolbox would throw on it.
			if (args.HostID != 0)
			{
				var host = this.RebuildToolbox(args.CollectorID, args.HostID);
				if (host != null)
				{
					// MostRecentTrace moves only when SolutionAttribute.QuoteDirectory accepts the
					// event's date against the current value.
					if (SolutionAttribute.QuoteDirectory(this.ho.MostRecentTrace, args.TraceDate))
					{
						this.ho.MostRecentTrace = args.TraceDate;
					}

					if (this.ho.InstantTraceGraphHostUpdates)
					{
						// Keyed by UniqueID, so several hops on one host before the loop wakes
						// produce one fetch.
						this.pendingHostUpdates.TryAdd(host.UniqueID, host);
						var _ = this.updateSignal.Set();
					}

					// Every hop on a known row is forwarded, whether or not instant updates are
					// enabled.
					this.TgvmCollection.ClearDomain(args, true);
				}
			}
		}

		/// <summary>
		/// Creates a new trace on a sentinel and adds the trace's target host to this summary.
		/// </summary>
		/// <returns>The new collector.</returns>
		public async Task<ICollector> RegisterDevice(string targetDescription, string configurationID, TimeSpan traceInterval, long sentinelID)
		{
			// Three awaited steps in order: create the trace, fetch its collector by the returned
			// ID, then add the target host's row and register it with the summary. Callers get the
			// collector, not the row.
			var configID = await this.hp.CreateNewTraceOnSentinel(targetDescription, configurationID, traceInterval, sentinelID, false).ConfigureAwait(false);
			var ourTrace = await this.hp.GetCollectorByIDAsync(configID).ConfigureAwait(false);
			var updatedHosts = await this.NavigateContext(ourTrace.CollectorID, ourTrace.TargetHost.HostID).ConfigureAwait(false);

			return ourTrace;
		}

		/// <summary>
		/// Creates a new trace and adds the trace's target host to this summary.
		/// </summary>
		/// <param name="targetIP">The target host of the trace.</param>
		/// <returns>The new collector.</returns>
		public async Task<ICollector> FormatProject(string targetDescription, string targetHostname, IPAddress targetIP, string configurationID, TimeSpan traceInterval, bool autoStart = true)
		{
			// Same sequence as RegisterDevice, but the trace is created from an address and
			// hostname, with autoStart passed through.
			var configID = await this.hp.CreateNewTraceAsync(targetDescription, targetIP, targetHostname, configurationID, traceInterval, null, autoStart).ConfigureAwait(false);
			var ourTrace = await this.hp.GetCollectorByIDAsync(configID).ConfigureAwait(false);
			var updatedHosts = await this.NavigateContext(ourTrace.CollectorID, ourTrace.TargetHost.HostID).ConfigureAwait(false);

			return ourTrace;
		}

		/// <summary>
		/// Retrieves the host node for the specified collector and host and adds the host to the summary.
		/// </summary>
		/// <param name="collectorID">The collector's ID.</param>
		/// <param name="hostID">The host ID.</param>
		/// <returns>The host node, or null if the collector could not be found.</returns>
		public async Task<WindowToken> NavigateContext(string collectorID, int hostID)
		{
			// The summary gains the host only when a row was produced; a missing collector or host
			// yields null and leaves the summary unchanged.
			var addedHost = await this.DetachPackage(collectorID, hostID).ConfigureAwait(false);
			if (addedHost != null)
			{
				this.summary.AddHost(collectorID, hostID);
			}

			return addedHost;
		}

		/// <summary>
		/// Retrieves the trace host node. Nodes are created if they do not already exist.
		/// </summary>
		/// <param name="collectorID">The collector's ID.</param>
		/// <param name="hostID">The host ID.</param>
		/// <returns> A task having a trace host node. </returns>
		private async Task<WindowToken> DetachPackage(string collectorID, int hostID)
		{
			WindowToken addedHost = null;

			// A collector that cannot be found yields null rather than an exception; a null host
			// from GetHost makes the synchronous overload fall back to the target host.
			var collector = await this.hp.GetCollectorByIDAsync(collectorID).ConfigureAwait(false);
			if (collector != null)
			{
				var host = collector.GetHost(hostID);
				addedHost = this.DetachPackage(collector, host);
			}


			return addedHost;
		}

		private WindowToken DetachPackage(ICollector collector, IHost host)
		{
			WindowToken addedHost = null;

			if (collector != null)
			{
				// found is true when no host was given (the target host is used) or when the given
				// host is the same object as TargetHost; == on interface types compares
				// references.
				bool found = false;

				if (host == null)
				{
					host = collector.TargetHost;
					found = true;
				}
				else
				{
					found = collector.TargetHost == host;
				}

				if (host != null)
				{
					if (string.IsNullOrEmpty(collector.CollectorID))
					{
						throw new Exception(SymbolList.QuoteDirectory(2753));
					}

					if (host.HostID == 0)
					{
						throw new Exception(SymbolList.QuoteDirectory(2848));
					}

					var collectorID = collector.GetConfigurationName();
					var collectorStatus = collector.GetStatus();
					var collectorSentinelID = collector.GetSentinelName();

					// Rows are matched by session ID and host ID, not collector ID. The factory
					// builds one row with the configuration name (held in the variable called
					// collectorID), status and sentinel name captured at this point, and the first
					// result is returned.
					addedHost = this.hostsTable.PublishAssembly(r => ProjectResolver.QuoteDirectory(r.SessionID, collector.SessionID) && r.Host.HostID == host.HostID, () => new WindowToken[1] { new WindowToken(host, collector, found, collectorID, collectorStatus, collectorSentinelID) }).FirstOrDefault();

					// MostRecentTrace moves forward only when SolutionAttribute.QuoteDirectory
					// accepts the collector's data end time.
					if (SolutionAttribute.QuoteDirectory(this.ho.MostRecentTrace, collector.GetDataTemporals().End))
					{
						this.ho.MostRecentTrace = collector.GetDataTemporals().End;
					}
				}
			}

			return addedHost;
		}

		public void OrderAction(WindowToken host)
		{
			var collectorStatus = host.Collector.Start();
		}

		public void CleanWindow(WindowToken host)
		{
			host.Collector.Pause();
		}

		public void DeployNode(WindowToken host)
		{
			// Closes the collector, then passes the host to TgvmCollection.RegisterMenu.
			var collectorStatus = host.Collector.Close(false);
			this.TgvmCollection.RegisterMenu(host.Host);
		}

		/// <summary>
		/// Checks whether there is a host with the specified collector ID
		/// </summary>
		public bool UnregisterCondition(string collectorID)
		{
			// Plain string equality on the row's collector ID, unlike the ProjectResolver
			// comparison used by the summary event handlers.
			return this.hostsTable.ClearAssistant(r => r.CollectorID == collectorID);
		}

		/// <summary>
		/// Returns the host summary for the host matching the target ID and collector ID
		/// </summary>
		public ProjectHelper DetachReference(int hostID, string collectorID)
		{
			// Throws instead of returning null when no row matches; an empty collector ID or a
			// zero host ID throws earlier, inside RebuildToolbox.
			var host = this.RebuildToolbox(collectorID, hostID);
			if (host != null)
			{
				return this.DetachReference(host);
			}

			throw new Exception(SymbolList.QuoteDirectory(2933));
		}

		public void DisableActivator(ICollector collector, IHost hostInfo)
		{
			var host = this.RebuildToolbox(collector.CollectorID, hostInfo.HostID);
			// Does nothing unless a row exists for this collector and host.
			if (host != null)
			{
				host.Collector.ReResolveDnsName(hostInfo.HostID);
			}
		}

		public void SaveNode(ICollector collector, IHost hostInfo, string newName)
		{
			var host = this.RebuildToolbox(collector.CollectorID, hostInfo.HostID);
			if (host != null)
			{
				host.Collector.RenameHost(hostInfo.HostID, newName);
			}
		}

		public ProjectHelper DetachReference(WindowToken host)
		{
			return this.DetachReference(host.Collector, host.Host);
		}

		public ProjectHelper DetachReference(ICollector collector, IHost host)
		{
			// The summary comes from TgvmCollection, and its time range is taken from its own
			// Collector rather than the collector argument: End becomes MostRecentTime and Start
			// becomes OldestPossibleTime.
			var hostSummary = this.TgvmCollection.ToggleDeployment(host, collector.CollectorID);
			var dataTemporals = hostSummary.Collector.GetDataTemporals();
			hostSummary.MostRecentTime = dataTemporals.End;
			hostSummary.OldestPossibleTime = dataTemporals.Start;

			return hostSummary;
		}

		/// <summary>
		/// Returns the host matching the collector ID and host ID
		/// </summary>
		public WindowToken RebuildToolbox(string collectorID, int hostID)
		{
			// Both arguments are checked before the lookup.
			if (string.IsNullOrEmpty(collectorID))
			{
				throw new Exception(SymbolList.QuoteDirectory(2964));
			}

			if (hostID == 0)
			{
				throw new Exception(SymbolList.QuoteDirectory(3081));
			}

			try
			{
				return this.hostsTable.RebuildConfig(r => r.CollectorID == collectorID && r.Host.HostID == hostID);
			}
			catch (InvalidOperationException e)
			{
				// Rethrown with the collector and host IDs formatted into the message; the
				// original is kept as the inner exception.
				throw new Exception(string.Format(SymbolList.QuoteDirectory(3176), collectorID, hostID), e);
			}
		}

		/// <summary>
		/// Frees resources used by this model.
		/// </summary>
		public override void Dispose()
		{
			// Cancel comes before Set, so the woken loop sees the cancellation and returns without
			// running another refresh.
			cancellation.Cancel();
			updateSignal.Set();

			summary.TraceHopEvent -= this.GeneratePath;
			summary.HostNameResolved -= this.DeleteOptions;
			summary.SummaryChanged -= this.DetachDevice;
			summary.TargetHostChanged -= this.ChangeAssembly;
			summary.SummaryRenamed -= this.ClearDomain;
			summary.CollectorConfigurationChanged -= this.ReplacePlugin;
			summary.CollectorStatusChanged -= this.BuildSelection;

			if (this.pendingChanges != null)
			{
				this.LoadVector -= this.ToggleDeployment;
			}

			// The summary is disposed only when it also implements ISummaryUpdateByEvents.
			if (this.summary as ISummaryUpdateByEvents != null)
			{
				this.summary.Dispose();
			}

			base.Dispose();
		}

		public void BatchBuildLine()
		{
			// Only for all-targets summaries: each Closed row goes to InsertDisk, then every
			// running collector the backend reports that has no row yet gets a row for its target
			// host. Rows added here are not registered with the summary and raise no item change.
			if (this.IsAllTargets)
			{
				foreach (var existingHost in this.hostsTable.FindConfig(r => r.PaneHelper.CollectorStatus == CollectorStatus.Closed))
				{
					this.FindResource(existingHost);
				}

				string[] collectorIDsFromBackend = this.hp.GetRunningCollectorsIDs();
				for (int i = 0; i < collectorIDsFromBackend.Length; i++)
				{
					string backendCollectorID = collectorIDsFromBackend[i];
					// Compares the live collector's ID (r.Collector.CollectorID), not the row's
					// CollectorID.
					if (this.hostsTable.RebuildConfig(r => r.Collector.CollectorID == backendCollectorID) == null)
					{
						ICollector lastCollector = this.hp.GetCollectorByID(backendCollectorID);
						if (lastCollector != null)
						{
							var updatedHost = this.DetachPackage(lastCollector, lastCollector.TargetHost);
						}
					}
				}
			}
		}

		public void ProcessCommand()
		{
			// Queues a full refresh and runs it on the calling thread instead of waking the loop.
			var _ = this.pendingHostUpdates.TryAdd(this.refreshAllKey, null);
			this.CloneMenuItem();
		}

		public void FindMemory()
		{
			// Same request as ProcessCommand, but left for the loop thread to run.
			var _ = this.pendingHostUpdates.TryAdd(this.refreshAllKey, null);
			var __ = this.updateSignal.Set();
		}

		/// <summary>
		/// Takes the queued work, then for each host fetches stats for that one host ID within the
		/// focus range. A single returned stat row is applied through EnableToolbox; afterwards ka
		/// is recomputed, rows passing CheckAssistant are notified, and the current sort is
		/// re-applied.
		/// </summary>
		public void CloneMenuItem()
		{
			List<WindowToken> hosts = new List<WindowToken>();
			// ConcurrentDictionary allows removal while it is being enumerated, and the
			// refresh-all key is retested on each pass, so a key added mid-loop still switches to
			// a full refresh.
			foreach (var omniscan in this.pendingHostUpdates)
			{
				WindowToken host;
				if (this.pendingHostUpdates.TryRemove(this.refreshAllKey, out host))
				{
					// Hosts collected before the key was found are dropped from the list, but the
					// full row list covers them; clearing also drops single-host entries the full
					// pass already includes.
					hosts = this.hostsTable.QuoteDirectory();
					pendingHostUpdates.Clear();
					break;
				}

				if (this.pendingHostUpdates.TryRemove(omniscan.Key, out host))
				{
					hosts.Add(host);
				}
			}

			foreach (var host in hosts)
			{
				var youngest = this.ho.FocusLeftTime;
				var mostRecent = this.ho.FocusRightTime;

				if (this.ho.InteractionMode == ControlFactory.ToolbarQueue.SelectionEditing)
				{
					// In SelectionEditing the range starts at the earliest possible time, so stats
					// cover everything up to the right focus edge.
					youngest = DateTime.MinValue;
				}

				var hostStats = host.Collector.GetTraceStatsByHostIDs(new int[1] { host.Host.HostID }, youngest, mostRecent, this.ColDefs.StatDefs.ChangeDomain());

				// Skips hosts with no stats whose collector is closed; cancellation ends the whole
				// pass here, before ka or the sort are updated.
				if (hostStats != null || host.Collector.GetStatus() != CollectorStatus.Closed)
				{
					if (cancellation.IsCancellationRequested)
					{
						return;
					}

					// Only a result with exactly one stat row is applied, since only one host ID
					// was requested; the stat definitions are attached first so EnableToolbox can
					// read the hop number.
					if (hostStats?.Stats?.Length == 1)
					{
						hostStats.SetStatDefs(this.ColDefs.StatDefs);

						this.EnableToolbox(host, hostStats.Stats[0]);
					}
				}
			}

			if (hosts.Any())
			{
				// Runs only when at least one host was processed.
				var maxRRT = this.hostsTable.SaveMethod(r => r.PaneHelper.Maximum);
				if (maxRRT != this.ka)
				{
					this.ka = maxRRT;
				}

				this.hostsTable.FindConfig(this.CheckAssistant).ForEach(this.DisconnectDirectory);
				this.SortVector();
			}
		}

		/// <summary>
		/// Each iteration sleeps for the debounce interval (unless instant updates are on) so
		/// requests can pile up, then blocks on updateSignal, then handles everything queued in one
		/// CloneMenuItem call. waitHandle is never set, so its WaitOne serves only as a timed
		/// sleep.
		/// </summary>
		private void RegisterPage()
		{
			StoreLayoutDirectoryTable.QuoteDirectory(SymbolList.QuoteDirectory(3291));

			ManualResetEvent waitHandle = new ManualResetEvent(false);
			while (!cancellation.IsCancellationRequested)
			{
				if (this.StatUpdateDebounceWait.Ticks > 0)
				{
					if (!this.ho.InstantTraceGraphHostUpdates)
					{
						waitHandle.WaitOne(this.StatUpdateDebounceWait);
					}
				}

				updateSignal.WaitOne();

				// Checked after waking because Dispose sets the signal to release this wait.
				if (cancellation.IsCancellationRequested)
				{
					return;
				}

				this.CloneMenuItem();
			}
		}

		private void OrderNode(WindowToken host)
		{
			this.itemChangedHandlers?.Invoke(new DialogSettings() { TargetItem = host, Change = SummaryChangeType.HostUpdated });
		}

		/// <summary>
		/// The hop number comes from the stat's definitions at index 0, or is 0 when there is no
		/// stat. Host data is refreshed when Host is non-null and stat values are applied when a
		/// stat is given; HostUpdated is raised only if either step reports a change.
		/// </summary>
		public void EnableToolbox(WindowToken host, IRouteHostStat stat)
		{
			var autoResize = false;
			var needsRefresh = false;

			ushort? hopNumberUShort = stat?.StatDefs?.HostHopNumber[stat, 0];
			ushort hopNumber = hopNumberUShort.HasValue ? hopNumberUShort.GetValueOrDefault() : (ushort)0;

			if (host.Host != null )
			{
				needsRefresh = host.PaneHelper.QuoteDirectory(hopNumber, host.Flag, host.Host);
			}

			if (stat != null)
			{
				autoResize = host.PaneHelper.ViewOutline(stat);
				// Hop is stored only together with a stat, so a call with host data alone leaves
				// the previous hop.
				host.PaneHelper.Hop = hopNumber;
			}

			if (autoResize || needsRefresh)
			{
				this.OrderNode(host);
			}
		}

		/// <summary>
		/// No-op until ReduceMenuItem has set a sort; CloneMenuItem calls it after each stats pass
		/// so new values keep the rows in order.
		/// </summary>
		public void SortVector()
		{
			if (this.CurrentSort != null)
			{
				this.ReduceMenuItem(this.CurrentSort, this.CurrentSortAscending);
			}
		}

		public void ReduceMenuItem(PageQueue sort, bool ascending)
		{
			// A sort that FunctionLoader.QuoteDirectory maps to non-null is replaced by a new
			// DiskHelper; otherwise the given sort is kept.
			this.CurrentSort = FunctionLoader.QuoteDirectory(sort) == null ? sort : new DiskHelper();
			this.CurrentSortAscending = ascending;

			if (this.CurrentSort != null)
			{
				string[] sortingPreferenceNames = new string[3]
				{
					SymbolList.QuoteDirectory(1802),
					SymbolList.QuoteDirectory(3344),
					SymbolList.QuoteDirectory(3349)
				};

				// The chain always starts with the passed-in sort, even when CurrentSort was
				// swapped for a DiskHelper. It continues with up to three saved preference sorts
				// from ColDefs and ends with MemoryOptions as the final tie-breaker, all in the
				// same direction.
				var sortComparers = new List<IComparer<DockingPaneHelper>>() { sort };

				foreach (var prefName in sortingPreferenceNames)
				{
					var savedSort = this.ColDefs.DisposeAddin(prefName);
					// Skips a saved comparer equal to the requested one so the same ordering is
					// not applied twice.
					if (savedSort != null && sort != savedSort)
					{
						sortComparers.Add(savedSort);
					}
				}

				sortComparers.Add(new MemoryOptions());

				// Sort listeners are notified only when the table's DisconnectImage returns true.
				if (this.hostsTable.DisconnectImage(new ToolbarAttribute(sortComparers, ascending)))
				{
					this.sortChangedHandlers?.Invoke(this);
				}
			}
		}

		/// <summary>
		/// Runs on the render queue: applies every queued change in FIFO order, calls
		/// afterChangesApplied once for the batch, then clears renderScheduled.
		/// </summary>
		private void CleanVector()
		{
			while (this.pendingChanges.Any())
			{
				DialogSettings updatedHostChange;
				if (this.pendingChanges.TryDequeue(out updatedHostChange))
				{
					this.applyItemChange(updatedHostChange);
				}
			}

			this.afterChangesApplied();

			// Cleared only after the batch, so changes raised during the drain do not schedule a
			// second CleanVector while this one is still running.
			var wasTriggered = Interlocked.CompareExchange(ref this.renderScheduled, 0, 1);
			// Changes enqueued after the loop ended but before the flag cleared lost
			// ToggleDeployment's CompareExchange, so this re-check schedules another drain for
			// them.
			if (this.pendingChanges.Any())
			{
				this.ToggleDeployment(null);
			}
		}

		private void FindResource(WindowToken host)
		{
			InsertDisk(host, false);
		}

		private bool CheckAssistant(WindowToken host)
		{
			// Passes the current ka to the row's PaneHelper.TestDeployment; rows that return true
			// get a HostUpdated notification in CloneMenuItem.
			return host.PaneHelper.TestDeployment(this.ka);
		}

		private void DisconnectDirectory(WindowToken host)
		{
			this.OrderNode(host);
		}
	}
}
