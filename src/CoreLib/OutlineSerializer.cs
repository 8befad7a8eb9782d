using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Seldevel.Controller;
using Seldevel.Model;
using Remoting;

namespace CoreLib
{
	/// <summary>
	/// Summary is a compilation of Seldevel collected trace routes.
	/// </summary>
	[HasSurrogateType(typeof(SummaryProxy))]
	public class OutlineSerializer : RemotableService, ISummary, IDisposable
	{
		#region Private member variables
		private StreamLoader session;
		private bool isAllTargets;
		private string uniqueID;
		private int dbID;
		private string name;
		private string configurationID;
		#endregion

		#region Constructors and initializers
		/// <summary>
		/// This constructor is not to be called directly. The session which will hold this summary should be used to request the summary.
		/// </summary>
		/// <param name="session">A reference to the session that contains this summary.</param>
		/// <param name="name">The display name of this summary.</param>
		public OutlineSerializer(StreamLoader session, bool isAllTargets, Remoting.IServerTransport transport, string name, string uniqueID) : base(transport, SymbolList.QuoteDirectory(53033), false)
		{
			this.session = session;
			IsAllTargets = isAllTargets;
			this.name = name;
			UniqueID = uniqueID;
			// publish the session's configuration id within the summary
			ConfigurationID = session.DefaultConfigurationID;

			// both session types subscribe to collection status event to mark all summaries as "collecting" information
			// but only indefinite period collectors maintain a single summary with all the hosts. finite use an "EntireDataAggregation" summary
			if (IsAllTargets)
			{
				// loop through all known collectors and add each one's hosts to the summary
				var collectors = this.session.SaveNode();
				// Each collector contributes only its current target host when the summary is
				// built; later hosts arrive through OnCollectorStatus.
				for (int i = 0; i < collectors.Length; ++i)
				{
					var collector = collectors[i];
					DisposeAddin(collector, collector.TargetHost);
				}

				// subscribe to the ongoing event to pickup any additions to the session
				this.session.CollectionStatusEvent += OnCollectorStatus;
			}

		}
		#endregion

		#region Public properties
		/// <summary>
		/// A list of hosts known to the summary.
		/// </summary>
		public List<ISummaryItem> Hosts
		{
			get
			{
				// Returns a copy made under the lock; changes to the returned list do not reach
				// the summary.
				lock (hostList) { return hostList.Cast<ISummaryItem>().ToList(); }
			}
			// Hosts can only be changed through the add and remove methods, so that events are
			// raised and handlers are kept in step.
			set { throw new InvalidOperationException(); }
		}
		private List<ToolbarTree> hostList = new List<ToolbarTree>();

		/// <summary>
		/// When true, the summary compiles data for every host and collector once it's available.
		/// When false, the summary is for a single host, being traced by a finite collector.
		/// </summary>
		public bool IsAllTargets { get { return isAllTargets; } set { isAllTargets = value; } }

		/// <summary>
		/// Internal Guid for this summary.
		/// </summary>
		public string UniqueID { get { return uniqueID; } set { uniqueID = value; } }

		/// <summary>
		/// Summary database id.
		/// </summary>
		public int DbID { get { return dbID; } set { dbID = value; } }

		/// <summary>
		/// The display name of this summary.
		/// </summary>
		public string Name { get { return name; } set { SetName(value); } }
		public void SetName(string newName)
		{
			// The name changes, and SummaryRenamed is raised, only when this check passes, so
			// setting the same name again does not raise the event.
			if (ActivityStream.QuoteDirectory(name, newName))
			{
				name = newName;
				if (SummaryRenamed != null) SummaryRenamed(UniqueID, name);
			}
		}

		/// <summary>
		/// The optional configuration id this summary is associated with.
		/// </summary>
		public string ConfigurationID { get { return configurationID; } set { configurationID = value; } }
		public void SetConfigID(string configID) { ConfigurationID = configID; }
		public async Task SetConfigIDAsync(string configID)
		{
			await Task.Run(() => ConfigurationID = configID).ConfigureAwait(false);
		}
		#endregion

		#region Public events
		/// <summary>
		/// This event notifies about each new traced hop.
		/// </summary>
		public event DeviceStream TraceHopEvent;

		/// <summary>
		/// This event notifies when a new hostname has been resolved and apply for a redraw.
		/// </summary>
		public event TemplateCollection HostNameResolved;

		/// <summary>
		/// This event notifies when the displayed target host within a collector changes.
		/// </summary>
		public event AspectList TargetHostChanged;

		/// <summary>
		/// This event notifies when host(s) are added and/or removed from the summary.
		/// </summary>
		public event BitmapTree SummaryChanged;

		/// <summary>
		/// This event notifies when the name of the summary is changed by another client.
		/// </summary>
		public event AssemblyEditor SummaryRenamed;

		/// <summary>
		/// This event notifies when the collector configuration changes.
		/// </summary>
		public event MemoryEventArgs CollectorConfigurationChanged;

		/// <summary>
		/// This event notifies when the collector status changes.
		/// </summary>
		public event AddinQueue CollectorStatusChanged;

		/// <summary>
		/// This event notifies when the collector trace interval changes.
		/// </summary>
		public event PackageCollection CollectorTraceIntervalChanged;
		#endregion

		#region Public methods
		/// <summary>
		/// Returns the IHost interface for the specified host within the specified collector that is contained within this summary.
		/// </summary>
		/// <param name="collectorID">The identifier of the collector within the session.</param>
		/// <param name="hostID">The identifier of the host within the collector.</param>
		/// <returns>IHost for the host or null if no host is found in this summary matching the parameters.</returns>
		public ToolbarTree PublishAssembly(string collectorID, int hostID)
		{
			lock (hostList)
			{
				// Returns the first match on both collector ID and host ID, or null when nothing
				// matches.
				foreach (var host in hostList) { if (host.CollectorID == collectorID) { if (host.HostID == hostID) return host; } }
			}
			return null;
		}

		/// <summary>
		/// Adds a new host to the summary.
		/// </summary>
		/// <param name="collectorID">The identifier of the collector within the session.</param>
		/// <param name="hostID">The identifier of the host within the collector.</param>
		public async void AddHost(string collectorID, int hostID)
		{
			try
			{
				// This is async void, so the caller cannot await it; a failure is traced here
				// rather than rethrown.
				var collector = await session.GetCollectorByIDAsync(collectorID);
				// A missing collector or host is ignored without any notification.
				var host = collector != null ? collector.GetHost(hostID) : null;
				if (host != null) DisposeAddin(collector, host);
			}
			catch (Exception ex) { System.Diagnostics.Trace.TraceError(new Exception(string.Format(SymbolList.QuoteDirectory(50021), ex.Message), ex).ToString()); }
		}

		/// <summary>
		/// Adds a collector's host to this summary.
		/// </summary>
		/// <param name="collector">Collector to fetch the host from.</param>
		/// <param name="host">Target host to add to the summary.</param>
		public void DisposeAddin(ICollector collector, IHost host, int dbID = 0)
		{
			// A null collector or host is ignored without notification.
			if (collector == null || host == null) return;
			ToolbarTree item;
			// prevent duplicates
			lock (hostList) { if (hostList.FirstOrDefault(key => key.CollectorID == collector.CollectorID && key.HostID == host.HostID) != null) return; item = new ToolbarTree(); hostList.Add(item); }
			item.HostEvents = collector.GetHostEvents(host.HostID);
			item.Collector = collector;
			item.CollectorID = collector.CollectorID;
			item.HostID = host.HostID;
			item.DbID = dbID;
			// subscribe to events
			collector.StatusChanged += OnCollectorStatus;
			collector.TargetHostChanged += OnTargetHostChanged;
			collector.ConfigurationChanged += OnCollectorConfigurationChanged;
			collector.TraceIntervalChanged += OnCollectorTraceIntervalChanged;
			item.HostEvents.HostNameChanged += OnHostNameChanged;
			item.HostEvents.TraceHop += OnTraceHop;
			// notify listeners
			if (SummaryChanged != null) { var change = new EmulatorSettings(); change.SummaryGuid = UniqueID; change.ChangeType = SummaryChangeType.HostAdded; change.CollectorID = collector.CollectorID; change.HostID = host.HostID; SummaryChanged(change); }
		}
		/// <summary>
		/// The delegate is copied into a local so an unsubscribe on another thread between the null
		/// check and the call cannot cause a null reference.
		/// </summary>
		private void OnCollectorConfigurationChanged(IConfigurationChangedArgs args) { var handler = CollectorConfigurationChanged; if (handler != null) handler(args); }
		private void OnCollectorTraceIntervalChanged(ITraceIntervalChangedArgs args) { var handler = CollectorTraceIntervalChanged; if (handler != null) handler(args); }

		/// <summary>
		/// Releases resources used by this summary.
		/// </summary>
		public override void Dispose()
		{
			// unsubscribe any parent session events if enabled
			session.CollectionStatusEvent -= OnCollectorStatus;
			IEnumerable<ToolbarTree> hosts;
			// The list is copied and cleared under the lock, and handlers are detached outside it,
			// so a handler that reads the hosts cannot deadlock against this call.
			lock (hostList) { hosts = hostList.ToList(); hostList.Clear(); }
			foreach (var host in hosts)
			{
				if (host != null)
				{
					if (host.Collector != null)
					{
						host.Collector.StatusChanged -= OnCollectorStatus;
						host.Collector.TargetHostChanged -= OnTargetHostChanged;
						host.Collector.ConfigurationChanged -= OnCollectorConfigurationChanged;
						host.Collector.TraceIntervalChanged -= OnCollectorTraceIntervalChanged;
					}
					if (host.HostEvents != null)
					{
						host.HostEvents.HostNameChanged -= OnHostNameChanged;
						host.HostEvents.TraceHop -= OnTraceHop;
					}
				}
			}
			base.Dispose();
		}

		private void OnTraceHop(ITraceEventArgs args) { var handler = TraceHopEvent; if (handler != null) handler(args); }
		/// <summary>
		/// The event is read twice here, so an unsubscribe between the check and the call can raise
		/// a null reference.
		/// </summary>
		private void OnHostNameChanged(IHostNameResolutionArgs args) { if (HostNameResolved != null) HostNameResolved(args); }
		private void OnCollectorStatus(ICollectorStatusEventArgs status)
		{
			IEnumerable<ToolbarTree> hosts;
			if (status.Action == CollectorAction.Closed)
			{
				// get the list of hosts being removed
				lock (hostList) { hosts = hostList.Where(key => key.CollectorID == status.CollectorID).ToList(); }
				// remove them one by one, updates will be sent
				foreach (var host in hosts)
				{
					// The collector ID is checked again even though the snapshot was already
					// filtered on it.
					if (host.CollectorID == status.CollectorID) RemoveSummaryItem(host);
				}
			}
			else if (status.Action == CollectorAction.Paused)
			{
				// get the list of affected hosts
				lock (hostList) { hosts = hostList.Where(key => key.CollectorID == status.CollectorID).ToList(); }
				// publish the change to each
				foreach (var host in hosts) PublishSummaryChange(SummaryChangeType.CollectorPaused, host);
				// notify about the change in status
				if (CollectorStatusChanged != null) CollectorStatusChanged(status);
			}
			else if (status.Action == CollectorAction.Started)
			{
				// if the collector is starting, add its host if not already added
				if (IsAllTargets)
				{
					// Only an all-targets summary picks up newly started collectors; a single-host
					// summary keeps the hosts it was given. DisposeAddin ignores a host that is
					// already present, so a repeated Started status adds nothing twice.
					var collector = this.session.GetCollectorByID(status.CollectorID);
					if (collector != null) DisposeAddin(collector, collector.TargetHost);
				}
				// get the list of affected hosts
				lock (hostList) { hosts = hostList.Where(key => key.CollectorID == status.CollectorID).ToList(); }
				// publish the change to each
				foreach (var host in hosts) PublishSummaryChange(SummaryChangeType.CollectorStarted, host);
				// notify about the change in status
				if (CollectorStatusChanged != null) CollectorStatusChanged(status);
			}
		}
		private void OnTargetHostChanged(ITargetHostChangedArgs args) { var handler = TargetHostChanged; if (handler != null) handler(args); }
		private void PublishSummaryChange(SummaryChangeType changeType, ISummaryItem item)
		{
			var change = new EmulatorSettings();
			change.ChangeType = changeType;
			change.CollectorID = item.CollectorID;
			change.HostID = item.HostID;
			change.SummaryGuid = UniqueID;
			if (SummaryChanged != null) SummaryChanged(change);
		}

		/// <summary>
		/// Removes all hosts from the specified session.
		/// </summary>
		/// <param name="sessionID">Session which will be removed from this summary.</param>
		public void RemoveAllHostsFromSession(string sessionID)
		{
			// Despite the name, this looks up a single collector by the given ID and removes only
			// that collector's hosts.
			var collector = session.GeneratePath(sessionID);
			if (collector != null)
			{
				IEnumerable<ToolbarTree> hosts;
				lock (hostList) { hosts = hostList.Where(key => key.CollectorID == collector.CollectorID).ToList(); }
				foreach (var host in hosts)
				{
					RemoveSummaryItem(host);
				}
			}
		}

		/// <summary>
		/// Removes a host from this summary.
		/// </summary>
		/// <param name="collectorID">The identifier of the collector.</param>
		/// <param name="hostID">The identifier of the host.</param>
		public void RemoveHost(string collectorID, int hostID)
		{
			ToolbarTree item;
			// Only the lookup is done under the lock; RemoveSummaryItem takes the lock again on
			// its own.
			lock (hostList) { item = hostList.FirstOrDefault(key => key.CollectorID == collectorID && key.HostID == hostID); }
			if (item != null) RemoveSummaryItem(item);
		}

		private void RemoveSummaryItem(ISummaryItem item)
		{
			IHostEvents hostEvents;
			lock (hostList)
			{
				// remove host from the hosts collection
				hostList.RemoveAll(key => key.CollectorID == item.CollectorID && key.HostID == item.HostID);
			}
			// unsubscribe all events
			var collector = this.session.DeployNode(item.CollectorID);
			hostEvents = collector == null
				? null
				: collector.GetHostEvents(item.HostID);
			if (hostEvents != null)
			{
				hostEvents.HostNameChanged -= OnHostNameChanged;
				hostEvents.TraceHop -= OnTraceHop;
			}
			// trigger summary change event notification
			if (SummaryChanged != null) { var change = new EmulatorSettings(); change.ChangeType = SummaryChangeType.HostRemoved; change.CollectorID = item.CollectorID; change.HostID = item.HostID; change.SummaryGuid = UniqueID; SummaryChanged(change); }
		}
		#endregion

		#region Internal methods used by Session
		string ISummary.ContractID { get { return ContractID; } set { ContractID = value; } }
		/// <summary>
		/// True when at least one host's collector requires entire data aggregation; false for an
		/// empty summary.
		/// </summary>
		public bool AnyRequireEntireDataAggregation() { lock (hostList) { return hostList.Any(key => EmulatorLayout.QuoteDirectory(key.Collector).EntireDataAggregationRequired); } }
		#endregion
	}
}
