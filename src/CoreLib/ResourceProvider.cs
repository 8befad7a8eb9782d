using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CoreLib
{
    /// <summary>
    /// In-memory session with no backing storage: it stays ad hoc, dynamic DNS off, zero load
    /// cycles, and its load and save methods do nothing.
    /// </summary>
    public class ResourceProvider : ActionQueue
    {
        private long hubSessionId;
        private Seldevel.Controller.CollectorMode collectorMode;
        private Action allocateDirectoryHandler;
        private ControlEventArgs quoteDirectoryHandler;
        private Action<PackageService> publishAssemblyHandler;

        private string sessionId;
        private string sentinelId;
        private long hubSentinelId;
        private string magnetoId;
        private string originalTarget;

        private DateTime startDateTime;
        private DateTime endTimeAtLoaded;

        private SymbolEditor targetHost;

        /// <summary>
        /// -1 means no database row; the private setter is never called here, so DbID stays -1.
        /// </summary>
        int dbId = -1;

        public ResourceProvider()
        {
        }

        public int DbID { get { return dbId; } private set { dbId = value; } }

        public long HubSessionID { get { return hubSessionId; } set { hubSessionId = value; } }
        /// <summary>
        /// Fixed to ad hoc; ChangePath does not alter it.
        /// </summary>
        public SessionPersistenceMode PersistenceMode { get { return SessionPersistenceMode.AdHoc; } }
        /// <summary>
        /// Fixed to Off; RegisterMenu does not alter it.
        /// </summary>
        public DynamicDnsMode DynamicDnsMode { get { return DynamicDnsMode.Off; } }

	public void RegisterMenu(DynamicDnsMode mode) { }

        public Seldevel.Controller.CollectorMode CollectorMode { get { return collectorMode; } set { collectorMode = value; } }

	public event Action AllocateDirectory
	{
	    // Compare-and-swap retry loop, so concurrent subscribers on different threads are never
	    // dropped.
	    add
	    {
		var newValue = allocateDirectoryHandler;

		Action oldValue;

		do
		{
		    oldValue = newValue;

		    var xchg = Delegate.Combine(oldValue, value) as Action;

		    newValue = Interlocked.CompareExchange(ref allocateDirectoryHandler, xchg, oldValue);
		}
		while (newValue != oldValue);
	    }
	    // Removal retries the same way until its swap lands on an unchanged field.
	    remove
	    {
		var newValue = allocateDirectoryHandler;

		Action oldValue;

		do
		{
		    oldValue = newValue;

		    var xchg = Delegate.Remove(oldValue, value) as Action;

		    newValue = Interlocked.CompareExchange(ref allocateDirectoryHandler, xchg, oldValue);
		}
		while (newValue != oldValue);
	    }
	}
	public event ControlEventArgs QuoteDirectory
	{
	    // Same lock-free subscribe pattern as AllocateDirectory, on its own field.
	    add
	    {
		var newValue = quoteDirectoryHandler;

		ControlEventArgs oldValue;

		do
		{
		    oldValue = newValue;

		    var xchg = Delegate.Combine(oldValue, value) as ControlEventArgs;

		    newValue = Interlocked.CompareExchange(ref quoteDirectoryHandler, xchg, oldValue);
		}
		while (newValue != oldValue);
	    }
	    remove
	    {
		var newValue = quoteDirectoryHandler;

		ControlEventArgs oldValue;

		do
		{
		    oldValue = newValue;

		    var xchg = Delegate.Remove(oldValue, value) as ControlEventArgs;

		    newValue = Interlocked.CompareExchange(ref quoteDirectoryHandler, xchg, oldValue);
		}
		while (newValue != oldValue);
	    }
	}
	public event Action<PackageService> PublishAssembly
	{
	    // Same lock-free subscribe pattern, one handler field per event.
	    add
	    {
		var newValue = publishAssemblyHandler;

		Action<PackageService> oldValue;

		do
		{
		    oldValue = newValue;

		    var xchg = Delegate.Combine(oldValue, value) as Action<PackageService>;

		    newValue = Interlocked.CompareExchange(ref publishAssemblyHandler, xchg, oldValue);
		}
		while (newValue != oldValue);
	    }
	    remove
	    {
		var newValue = publishAssemblyHandler;

		Action<PackageService> oldValue;

		do
		{
		    oldValue = newValue;

		    var xchg = Delegate.Remove(oldValue, value) as Action<PackageService>;

		    newValue = Interlocked.CompareExchange(ref publishAssemblyHandler, xchg, oldValue);
		}
		while (newValue != oldValue);
	    }
	}

	public int AdHocLoadCycles => 0;
	public bool RebuildConfig(MenuItemService menuItem, Hosts hosts) => false;
	public bool DisposeAddin => false;

	public void DisconnectImage(MenuItemService menuItem, Hosts hosts, ProgressInfo progress) { }
	public void SearchAssistant(SolutionConverter converter, MenuItemService menuItem, Hosts hosts) { }
	public void ToggleDeployment(PackageService package, MenuItemService menuItem, Hosts hosts) { }
	public void SortAction(PackageService package, MenuItemService menuItem, Hosts hosts, long operationId) { }
	public SolutionConverter RegisterForm(MenuItemService menuItem, Hosts hosts, long id) => null;
	public bool RebuildConfig(MenuItemService menuItem, Hosts hosts) => false;
	/// <summary>
	/// Both bounds are read from the clock separately, so end can be a few ticks later than start
	/// rather than exactly equal.
	/// </summary>
	public void ChangeDomain(MenuItemService menuItem, Hosts hosts, out DateTime start, out DateTime end)
	{
	    start = DateTime.UtcNow;
	    end = DateTime.UtcNow;
	}
	public void LoadVector(MenuItemService menuItem, Hosts hosts, DateTime start, DateTime end, int first, int count) { }
	public void ClearDevice() { }
	public string SessionID { get { return sessionId; } set { sessionId = value; } }
	public string SentinelID { get { return sentinelId; } set { sentinelId = value; } }
	public long HubSentinelID { get { return hubSentinelId; } set { hubSentinelId = value; } }
	public string MagnetoID { get { return magnetoId; } set { magnetoId = value; } }
	public string OriginalTarget { get { return originalTarget; } set { originalTarget = value; } }
	public DateTime StartDateTime { get { return startDateTime; } set { startDateTime = value; } }
	public DateTime EndTimeAtLoaded { get { return endTimeAtLoaded; } set { endTimeAtLoaded = value; } }
	public SymbolEditor TargetHost { get { return targetHost; } set { targetHost = value; } }

        public void BuildCondition() { }
        public void SaveMethod(CommandInfo command) { }
        public void BatchBuildRegistry(int id) { }
        public void UpdateNetwork(SymbolEditor editor) { }
        public void ChangePath(SessionPersistenceMode mode) { }
        public void ChangeAssembly(MenuItemService menuItem, Hosts hosts, DateTime start, DateTime end) { }
        public void SortVector(MenuItemService menuItem, DateTime time, int count) { }
        public void TestDeployment() { }
	public SolutionConverter BuildSelection(MenuItemService menuItem, Hosts hosts, DateTime time) => null;
	/// <summary>
	/// Returns a default ArraySegment, whose Array is null, not an empty segment, so callers must
	/// not read through Array.
	/// </summary>
	public ArraySegment<PackageService> FindConfig(MenuItemService menuItem, Hosts hosts, DateTime start, DateTime end) => default(ArraySegment<PackageService>);
	/// <summary>
	/// Empty array rather than null for any range and count.
	/// </summary>
	public PackageService[] FindConfig(MenuItemService menuItem, Hosts hosts, long start, long end, int count) => new PackageService[0];
	public List<SolutionConverter> ClearAssistant(MenuItemService menuItem, Hosts hosts, int count) => new List<SolutionConverter>();
	public void ReplacePlugin(Hosts hosts) { }
    }
}
