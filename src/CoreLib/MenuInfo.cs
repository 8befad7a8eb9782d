/*
 * Keeps one ProjectHelper time graph per host in hostTimeGraphs, and _hostIDList maps the
 * ProjectHelper.UpdateNetwork key of collector ID and host ID back to the host so trace events can
 * find their graph. ToggleDeployment creates graphs through ClearAssistant, which wires each
 * graph's events back into this class, and RegisterMenu disposes and removes them; both raise
 * AllocateDirectory with a TemplateStream whose TimegraphAdded flag tells an addition from a
 * removal. When one graph changes its view, ChangeAssembly and BatchBuildRegistry push the same
 * right edge and period to every graph, with isUpdating blocking re-entry. ClearDomain feeds trace
 * results into the matching graph, and all graphs receive the same FunctionSettings instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Utils;

namespace CoreLib
{
	public class MenuInfo
	{
		#region Constructors
		public MenuInfo(IPingServer pingServer, ToolboxEventArgs tbbInfo, bool forSummary, LicenseStatusMode effectiveMode)
		{
			this.pingServer = pingServer;
			toolboxInfo = tbbInfo;
			ForSummary = forSummary;
			EffectiveMode = effectiveMode;
		}

		#endregion Constructors

		#region Delegates

		public delegate int ClientContext(IHost host, string collectorID);

		public delegate void DirectoryDesigner(DateTime ViewLeftTime, DateTime ViewRightTime);

		public delegate void TextFileSet(DateTime ViewLeftTime, DateTime ViewRightTime);

		#endregion Delegates

		#region Events

		public event DirectoryDesigner QuoteDirectory;

		public event Action<TemplateStream> AllocateDirectory;

		public event TextFileSet PublishAssembly;

		public event NetworkList DisposeAddin;

		public event Action<string, int> ViewOutline;

		public event Action BuildCondition;

		#endregion Events

		#region Fields

		/// <summary>
		/// Index from the ProjectHelper.UpdateNetwork key to the host, written by ClearAssistant
		/// and cleared per entry by RegisterMenu, so it follows hostTimeGraphs.
		/// </summary>
		private readonly ConcurrentDictionary<string, IHost> _hostIDList = new ConcurrentDictionary<string, IHost>();
		private readonly ConcurrentDictionary<IHost, ProjectHelper> hostTimeGraphs = new ConcurrentDictionary<IHost, ProjectHelper>();
		private readonly FunctionSettings functionSettings = new FunctionSettings();
		/// <summary>
		/// When null, new graphs get hop number 0 and existing graphs keep their hop numbers.
		/// </summary>
		public ClientContext kz;
		private ToolboxEventArgs toolboxInfo;
		private bool forSummary;
		/// <summary>
		/// Guard shared by DisconnectImage and BatchBuildRegistry: a nested call made while one of
		/// them is pushing values to the graphs returns at once.
		/// </summary>
		private bool isUpdating;
		private LicenseStatusMode effectiveMode;
		private IPingServer pingServer;
		private TemplateStream templateStream = new TemplateStream();
		private Func<int> getControlHeight = () => 0;
		private Func<int> getHeightFromSettings = () => 0;
		/// <summary>
		/// Last automatic scale returned by RegisterForm; a change re-sorts the other graphs.
		/// </summary>
		private float lastMaxLatency;
		/// <summary>
		/// The default lets a graph be created for every host and collector.
		/// </summary>
		private PageEditor canShowTimegraph = (host, collectorID) => true;

		#endregion Fields

		#region Properties

		public int Count
		{
			get
			{
				return this.hostTimeGraphs.Count;
			}
		}

		public bool ForSummary
		{
			get
			{
				return this.forSummary;
			}
			private set
			{
				this.forSummary = value;
			}
		}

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

		public Func<int> GetControlHeight
		{
			get
			{
				return this.getControlHeight;
			}
			set
			{
				this.getControlHeight = value;
			}
		}

		public Func<int> GetHeightFromSettings
		{
			get
			{
				return this.getHeightFromSettings;
			}
			set
			{
				this.getHeightFromSettings = value;
			}
		}


		public bool HasTimeGraphs
		{
			get
			{
				return this.hostTimeGraphs.Count > 0;
			}
		}


		public PageEditor CanShowTimegraph
		{
			get
			{
				return this.canShowTimegraph;
			}
			set
			{
				this.canShowTimegraph = value;
			}
		}

		#endregion Properties

		#region Methods

		public void TestDeployment()
		{
			using (IEnumerator<KeyValuePair<IHost, ProjectHelper>> enumerator = this.hostTimeGraphs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Value.DeleteOptions();
				}
			}
		}

		public void RebuildConfig()
		{
			this.ChangeDomain();
		}

		/// <summary>
		/// Disposes every graph before clearing the map; unlike RegisterMenu it raises no
		/// AllocateDirectory notification.
		/// </summary>
		public void ChangeDomain()
		{
			using (IEnumerator<KeyValuePair<IHost, ProjectHelper>> enumerator = this.hostTimeGraphs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Value.Dispose();
				}
			}
			this.hostTimeGraphs.Clear();
		}

		/// <summary>
		/// Builds, wires and registers the graph for one host and collector ID. Returns null
		/// without registering when the ping server has no collector with that ID.
		/// </summary>
		private ProjectHelper ClearAssistant(IHost currentFilter, string logMap)
		{
			ProjectHelper timegraphVM = new ProjectHelper();
			timegraphVM.IsJitterEnabled = delegate
			{
				// Evaluated on each call, so the divisor is hostTimeGraphs.Count at that moment
				// plus one; e.g. a control height of 600 with 2 graphs gives 600 / 3 = 200,
				// compared against JitterHideHeight.
				return EffectiveMode == LicenseStatusMode.Professional && toolboxInfo.hl.ShowJitterGraphs && GetControlHeight() / (hostTimeGraphs.Count + 1) >= this.toolboxInfo.hl.JitterHideHeight;
			};
			timegraphVM.mp = RegisterForm;
			ICollector collectorByID = pingServer.GetCollectorByID(logMap);
			if (collectorByID == null)
			{
				return null;
			}
			timegraphVM.ChangePath(collectorByID, currentFilter, this.functionSettings, this.toolboxInfo.ho, this.EffectiveMode);
			int hopNumber = (kz == null) ? 0 : kz(currentFilter, logMap);
			timegraphVM.QuoteDirectory += new NetworkList(LoadVector);
			timegraphVM.HopNumber = hopNumber;
			timegraphVM.ViewOutline += ChangeAssembly;
			timegraphVM.RegisterForm += FindConfig;
			timegraphVM.PublishAssembly += delegate
			{
				Action<string, int> viewOutline = this.ViewOutline;
				if (viewOutline == null)
				{
					return;
				}
				viewOutline(timegraphVM.Collector.CollectorID, timegraphVM.Host.HostID);
			};
			// Each existing graph gets a fresh hop number from kz; a result of zero leaves its hop
			// number as it was, and an exception for one graph is reported through DisposeAddin
			// without stopping the loop.
			if (kz != null)
			{
				using (IEnumerator<KeyValuePair<IHost, ProjectHelper>> enumerator = this.hostTimeGraphs.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<IHost, ProjectHelper> kv = enumerator.Current;
						try
						{
							var hopNumber2 = kz.Invoke(kv.Key, kv.Value?.Collector != null ? kv.Value.Collector.CollectorID : "");
							if (hopNumber2 != 0)
							{
								kv.Value.HopNumber = hopNumber2;
							}
						}
						catch (Exception exception)
						{
							DisposeAddin?.Invoke(exception);
						}
					}
				}
			}
			// The host index is written only when the map accepted the new graph, but
			// AllocateDirectory is raised either way.
			if (this.hostTimeGraphs.TryAdd(currentFilter, timegraphVM))
			{
				this._hostIDList.TryAdd(ProjectHelper.UpdateNetwork(logMap, currentFilter.HostID), currentFilter);
			}
			this.AllocateDirectory?.Invoke(new TemplateStream
			{
				NewTimeGraphVM = timegraphVM,
				CollectorID = logMap,
				HostID = currentFilter.HostID,
				TimegraphAdded = true
			});
			return timegraphVM;
		}

		/// <summary>
		/// Returns the latency scale for a graph. A ScaleSampleTimesMS of -2 outside summary mode
		/// selects the automatic scale; a positive setting is used as a fixed value; otherwise the
		/// graph's own MaxLatency is used, or 10 when it is not positive.
		/// </summary>
		public float RegisterForm(ProjectHelper currentFilter)
		{
			float linkLatency;
			if (this.toolboxInfo != null && toolboxInfo.hl.ScaleSampleTimesMS == -2 && !forSummary)
			{
				float maxLatency = 0f;
				// The automatic scale comes from the graph with the highest hop number that has a
				// positive MaxLatency; e.g. hop 3 with 0 and hop 2 with 45 gives 45. It falls back
				// to 10 when none qualifies.
				foreach (ProjectHelper host in hostTimeGraphs.Values.OrderByDescending(h => h.HopNumber))
				{
					if (host.MaxLatency > 0)
					{
						maxLatency = host.MaxLatency;
						break;
					}
				}
				if (maxLatency <= 0f)
				{
					maxLatency = 10f;
				}
				// When the automatic scale changes, every graph except the one asking gets
				// SortAction, highest hop number first; the asking graph receives the new value as
				// the return.
				if (lastMaxLatency != maxLatency)
				{
					lastMaxLatency = maxLatency;
					using (IEnumerator<ProjectHelper> enumaerator = hostTimeGraphs.Values.Where(h => h != currentFilter).OrderByDescending(h => h.HopNumber).GetEnumerator())
					{
						while (enumaerator.MoveNext())
						{
							ProjectHelper item = enumaerator.Current;
							item.SortAction();
						}
					}

				}
				return maxLatency;
			}
			if (toolboxInfo != null && toolboxInfo.hl.ScaleSampleTimesMS > 0)
			{
				return toolboxInfo.hl.ScaleSampleTimesMS;
			}
			linkLatency = currentFilter.MaxLatency;
			return linkLatency > 0 ? linkLatency : 10f;
		}

		private void FindConfig(ProjectHelper currentFilter)
		{
			this.RegisterMenu(currentFilter.Host);
		}

		private void LoadVector(Exception currentFilter)
		{
			DisposeAddin?.Invoke(currentFilter);
		}

		/// <summary>
		/// Sets the same view period on every graph; ignored while an update is already running.
		/// </summary>
		public void DisconnectImage(TimeSpan currentFilter)
		{
			if (isUpdating)
			{
				return;
			}
			isUpdating = true;
			try
			{
				using (IEnumerator<KeyValuePair<IHost, ProjectHelper>> enumerator = this.hostTimeGraphs.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.Value.ViewPeriod = currentFilter;
					}
					return;
				}
			}
			finally
			{
				isUpdating = false;
			}
		}

		public void SaveMethod()
		{
			using (IEnumerator<KeyValuePair<IHost, ProjectHelper>> enumerator = this.hostTimeGraphs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Value.BatchBuildRegistry();
				}
			}
		}

		public void BatchBuildRegistry(ProjectHelper currentFilter, DateTime logMap)
		{
			BatchBuildRegistry(currentFilter, logMap, TimeSpan.Zero);
		}

		/// <summary>
		/// Moves every graph to one right edge and period, then raises QuoteDirectory with the
		/// resulting window.
		/// </summary>
		public void BatchBuildRegistry(ProjectHelper currentFilter, DateTime logMap, TimeSpan idToken)
		{
			if (this.isUpdating)
			{
				return;
			}
			this.isUpdating = true;
			// The shared right time is stored only outside live scrolling, while the period is
			// stored even when it is zero.
			if (!toolboxInfo.ho.IsLiveScrolling)
			{
				toolboxInfo.ho.TimeGraphRightTime = logMap;
			}
			toolboxInfo.ho.TimeGraphPeriod = idToken;
			try
			{
				using (IEnumerator<KeyValuePair<IHost, ProjectHelper>> enumerator = this.hostTimeGraphs.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<IHost, ProjectHelper> item = enumerator.Current;
						// A graph's right edge is its own MostRecentTime when live scrolling, or
						// when logMap lies past that time, provided it has data (MostRecentTime
						// not MinValue); otherwise it is logMap.
						if (toolboxInfo.ho.IsLiveScrolling)
						{
							if (item.Value.MostRecentTime != DateTime.MinValue)
							{
								item.Value.ViewRightTime = item.Value.MostRecentTime;
							}
							else
							{
								item.Value.ViewRightTime = logMap;
							}
						}
						else if (logMap > item.Value.MostRecentTime)
						{
							if (item.Value.MostRecentTime != DateTime.MinValue)
							{
								item.Value.ViewRightTime = item.Value.MostRecentTime;
							}
							else
							{
								item.Value.ViewRightTime = logMap;
							}
						}
						else
						{
							item.Value.ViewRightTime = logMap;
						}
						// A zero period takes the first graph's ViewPeriod, which then goes to all
						// later graphs and to QuoteDirectory; e.g. zero with a first graph at 5
						// minutes gives the window logMap minus 5 minutes to logMap. With no
						// graphs it stays zero.
						if (idToken == TimeSpan.Zero)
						{
							idToken = item.Value.ViewPeriod;
						}
						item.Value.ViewPeriod = idToken;
					}
				}
				if (QuoteDirectory != null)
				{
					QuoteDirectory(logMap - idToken, logMap);
				}
			}
			finally
			{
				this.isUpdating = false;
			}
		}

		/// <summary>
		/// Handler for a graph's ViewOutline event. When the graph has both data and a view, live
		/// scrolling is on only if the view ends after the newest sample. A changed period clears
		/// the shared VectorStack cache before the view is pushed to all graphs.
		/// </summary>
		private void ChangeAssembly(ProjectHelper currentFilter, DateTime logMap, TimeSpan idToken)
		{
			if (currentFilter.MostRecentTime != DateTime.MinValue)
			{
				if (currentFilter.ViewRightTime != DateTime.MinValue)
				{
					toolboxInfo.ho.IsLiveScrolling = (currentFilter.ViewRightTime > currentFilter.MostRecentTime);
				}
			}
			this.functionSettings.ForTimeSpan = idToken;
			this.BatchBuildRegistry(currentFilter, logMap, idToken);
		}

		/// <summary>
		/// Returns null when no host is registered under the key built from the collector ID and
		/// host ID.
		/// </summary>
		private IHost SearchAssistant(string currentFilter, int logMap)
		{
			string hostIDKey = ProjectHelper.UpdateNetwork(currentFilter, logMap);
			IHost host;
			_hostIDList.TryGetValue(hostIDKey, out host);
			return host;
		}

		/// <summary>
		/// Acts as a toggle: a host that already has a graph loses it, and any other host gets a
		/// new one if allowed.
		/// </summary>
		public void SortAction(IHost currentFilter, string logMap)
		{
			if (hostTimeGraphs.ContainsKey(currentFilter))
			{
				RegisterMenu(currentFilter);
				return;
			}
			ProjectHelper retVal = ToggleDeployment(currentFilter, logMap);
		}

		/// <summary>
		/// Returns the existing graph marked as highlighted, or creates one. Returns null when
		/// CanShowTimegraph refuses or the collector is unknown.
		/// </summary>
		public ProjectHelper ToggleDeployment(IHost currentFilter, string logMap)
		{
			ProjectHelper value;
			if (hostTimeGraphs.TryGetValue(currentFilter, out value))
			{
				value.IsHighlighted = true;
				return value;
			}
			return !this.CanShowTimegraph(currentFilter, logMap) ? null : ClearAssistant(currentFilter, logMap);
		}
		/// <summary>
		/// Returns whichever graph the dictionary enumerates first, or null when there are none.
		/// </summary>
		public ProjectHelper UpdateNetwork()
		{
			using (IEnumerator<KeyValuePair<IHost, ProjectHelper>> enumerator = this.hostTimeGraphs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<IHost, ProjectHelper> item = enumerator.Current;
					return item.Value;
				}
			}
			return null;
		}

		public ProjectHelper ClearDevice(IHost currentFilter)
		{
			ProjectHelper result;
			if (!this.hostTimeGraphs.TryGetValue(currentFilter, out result))
			{
				result = null;
			}
			return result;
		}
		/// <summary>
		/// Linear scan; returns null when no graph matches both the host ID and the collector ID.
		/// </summary>
		public ProjectHelper ClearDevice(int currentFilter, string logMap)
		{
			return this.hostTimeGraphs.Values.FirstOrDefault((ProjectHelper h) => h.Host.HostID == currentFilter && h.Collector.CollectorID == logMap);
		}

		public bool ChangePath(IHost currentFilter)
		{
			return currentFilter != null && this.hostTimeGraphs.ContainsKey(currentFilter);
		}

		public bool ChangePath(int currentFilter, string logMap)
		{
			return this.hostTimeGraphs.Any((KeyValuePair<IHost, ProjectHelper> h) => h.Value.Host.HostID == currentFilter && h.Value.Collector.CollectorID == logMap);
		}

		public void RegisterMenu(int currentFilter, string logMap)
		{
			// FirstOrDefault yields a default pair with a null Key when nothing matches, which the
			// check below catches.
			KeyValuePair<IHost, ProjectHelper> kvp = hostTimeGraphs.FirstOrDefault(h => h.Key.HostID == currentFilter && h.Value.Collector.CollectorID == logMap);
			if (kvp.Key != null)
			{
				RegisterMenu(kvp.Key);
			}
		}

		/// <summary>
		/// Disposes and removes the host's graph, removes its index entry through the graph's Key,
		/// and raises AllocateDirectory with TimegraphAdded false. Does nothing for a host without
		/// a graph.
		/// </summary>
		public void RegisterMenu(IHost currentFilter)
		{
			if (this.hostTimeGraphs.ContainsKey(currentFilter))
			{
				this.hostTimeGraphs[currentFilter].Dispose();
				ProjectHelper removedVal;
				hostTimeGraphs.TryRemove(currentFilter, out removedVal);
				IHost removedHost;
				_hostIDList.TryRemove(removedVal.Key, out removedHost);
				this.AllocateDirectory?.Invoke(new TemplateStream
				{
					TimegraphAdded = false,
					HostID = currentFilter.HostID,
					CollectorID = removedVal.Collector.CollectorID
				});
			}
		}

		/// <summary>
		/// Collects each graph's Host property rather than the dictionary key.
		/// </summary>
		public List<IHost> ReplacePlugin()
		{
			List<IHost> ret = new List<IHost>();
			using (IEnumerator<KeyValuePair<IHost, ProjectHelper>> kvPairs = this.hostTimeGraphs.GetEnumerator())
			{
				while (kvPairs.MoveNext())
				{
					KeyValuePair<IHost, ProjectHelper> item = kvPairs.Current;
					ret.Add(item.Value.Host);
				}
				return ret;
			}
		}

		public ICollection<ProjectHelper> BuildSelection()
		{
			return this.hostTimeGraphs.Values;
		}


		/// <summary>
		/// Applies a trace result to the graph for its collector and host, and ignores it when no
		/// graph is registered. With logMap false, or outside live scrolling, only MostRecentTime
		/// moves forward.
		/// </summary>
		public void ClearDomain(ITraceEventArgs currentFilter, bool logMap = true)
		{
			int hostID = currentFilter.HostID;
			IHost host = this.SearchAssistant(currentFilter.CollectorID, currentFilter.HostID);
			if (host == null)
			{
				return;
			}
			ProjectHelper graph;
			if (!this.hostTimeGraphs.TryGetValue(host, out graph))
			{
				return;
			}
			if (logMap)
			{
				if (this.toolboxInfo.ho.IsLiveScrolling)
				{
					if (graph.HopNumber == 0)
					{
						graph.HopNumber = currentFilter.HopNumber;
					}
					// A zero hop number is first taken from the trace. The point is then added
					// with the graph's TicksPerPoint minus the trace interval in ticks.
					bool timeGraphPeriodChanged = graph.DeployNode(ToolboxQueueDirectoryTable.AllocateDirectory(currentFilter.TraceDate, graph.TicksPerPoint - currentFilter.TraceInterval.Ticks));
					// A newer trace moves the view to end at it and raises PublishAssembly with
					// the new window. Otherwise DetachDevice runs only when DeployNode returned
					// true.
					if (currentFilter.TraceDate > graph.MostRecentTime)
					{
						graph.HopNumber = currentFilter.HopNumber;
						graph.MostRecentTime = currentFilter.TraceDate;
						graph.ViewRightTime = graph.MostRecentTime;
						PublishAssembly?.Invoke(graph.ViewLeftTime, graph.ViewRightTime);
						return;
					}
					if (!timeGraphPeriodChanged)
					{
						return;
					}
					graph.DetachDevice();
					return;
				}
			}
			if (currentFilter.TraceDate > graph.MostRecentTime)
			{
				graph.MostRecentTime = currentFilter.TraceDate;
			}
		}

		#endregion Methods

		
	}
}
