/*
 * MenuCollection is a ServerType that hands out session objects. DisconnectImage and SaveMethod
 * build ResourceProvider instances, BuildCondition builds an empty VectorProvider, and most other
 * methods return fixed results such as null, false, zero or empty arrays. Its four events keep
 * their subscriber lists in private delegate fields. Those fields are updated with lock-free
 * compare-and-swap loops, so threads can subscribe and unsubscribe at the same time without a
 * lock. The constructor and Dispose do no work, so no call order is required.
 */
using Seldevel.Persistence;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CoreLib
{
    public class MenuCollection : ServerType, IDisposable
    {
	/// <summary>
	/// Backing delegate for QuoteDirectory. It is null when nobody is subscribed, and it is
	/// replaced as a whole rather than changed in place, because delegates are immutable.
	/// </summary>
	private Action<Exception> exceptionHandler;
	private BookmarkSite allocateDirectoryHandler;
	private BookmarkSite publishAssemblyHandler;
	private SymbolStack disposeAddinHandler;

        public MenuCollection()
        {
        }

        /// <summary>
        /// Reading this property always throws InvalidOperationException, and so do
        /// AlertConfigStorage and SquadStorage below, so callers must not read them on this type.
        /// </summary>
        public ResourceType AggregateSampleRequests
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        public SolutionFactory AlertConfigStorage
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        public LineSet SquadStorage
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        public event Action<Exception> QuoteDirectory
        {
            add
            {
                // Take a snapshot of the current list, combine the new handler into it, and store
                // the result only if the field still holds that snapshot. CompareExchange returns
                // what the field held. If another thread changed it meanwhile, the loop retries
                // with that newer value. For example, thread A reads null, thread B installs h1,
                // A's exchange fails, and A retries by combining into h1, so both handlers are
                // kept.
                var newValue = exceptionHandler;

                Action<Exception> oldValue;

                do
                {
                    oldValue = newValue;

                    var xchg = Delegate.Combine(oldValue, value) as Action<Exception>;

                    newValue = Interlocked.CompareExchange(ref exceptionHandler, xchg, oldValue);
                }
                while (newValue != oldValue);
            }
            remove
            {
                // Same loop as add. Removing a handler that was never added leaves the list
                // unchanged, removing the last one leaves the field null, and a handler added
                // twice loses only its last occurrence.
                var newValue = exceptionHandler;

                Action<Exception> oldValue;

                do
                {
                    oldValue = newValue;

                    var xchg = Delegate.Remove(oldValue, value) as Action<Exception>;

                    newValue = Interlocked.CompareExchange(ref exceptionHandler, xchg, oldValue);
                }
                while (newValue != oldValue);
            }
        }
        /// <summary>
        /// Uses the same compare-and-swap pattern as QuoteDirectory, on allocateDirectoryHandler.
        /// The PublishAssembly and DisposeAddin events below follow it too.
        /// </summary>
        public event BookmarkSite AllocateDirectory
        {
            add
            {
                var newValue = allocateDirectoryHandler;

                BookmarkSite oldValue;

                do
                {
                    oldValue = newValue;

                    var xchg = Delegate.Combine(oldValue, value) as BookmarkSite;

                    newValue = Interlocked.CompareExchange(ref allocateDirectoryHandler, xchg, oldValue);
                }
                while (newValue != oldValue);
            }
            remove
            {
                var newValue = allocateDirectoryHandler;

                BookmarkSite oldValue;

                do
                {
                    oldValue = newValue;

                    var xchg = Delegate.Remove(oldValue, value) as BookmarkSite;

                    newValue = Interlocked.CompareExchange(ref allocateDirectoryHandler, xchg, oldValue);
                }
                while (newValue != oldValue);
            }
        }
        public event BookmarkSite PublishAssembly
        {
            add
            {
                var newValue = publishAssemblyHandler;

                BookmarkSite oldValue;

                do
                {
                    oldValue = newValue;

                    var xchg = Delegate.Combine(oldValue, value) as BookmarkSite;

                    newValue = Interlocked.CompareExchange(ref publishAssemblyHandler, xchg, oldValue);
                }
                while (newValue != oldValue);
            }
            remove
            {
                var newValue = publishAssemblyHandler;

                BookmarkSite oldValue;

                do
                {
                    oldValue = newValue;

                    var xchg = Delegate.Remove(oldValue, value) as BookmarkSite;

                    newValue = Interlocked.CompareExchange(ref publishAssemblyHandler, xchg, oldValue);
                }
                while (newValue != oldValue);
            }
        }
        public event SymbolStack DisposeAddin
        {
            add
            {
                var newValue = disposeAddinHandler;

                SymbolStack oldValue;

                do
                {
                    oldValue = newValue;

                    var xchg = Delegate.Combine(oldValue, value) as SymbolStack;

                    newValue = Interlocked.CompareExchange(ref disposeAddinHandler, xchg, oldValue);
                }
                while (newValue != oldValue);
            }
            remove
            {
                var newValue = disposeAddinHandler;

                SymbolStack oldValue;

                do
                {
                    oldValue = newValue;

                    var xchg = Delegate.Remove(oldValue, value) as SymbolStack;

                    newValue = Interlocked.CompareExchange(ref disposeAddinHandler, xchg, oldValue);
                }
                while (newValue != oldValue);
            }
        }
	/// <summary>
	/// Builds a ResourceProvider through its object initializer. The optional identifiers default
	/// to empty strings and zero, so a call passing only sessionId and originalTarget leaves
	/// MagnetoID and SentinelID as "" and HubSessionID as 0 on the provider.
	/// </summary>
	public ActionQueue DisconnectImage(string sessionId, string originalTarget, string magnetoId = "", string sentinelId = "", long lastUpdateId = 0, long hubSessionId = 0, Seldevel.Controller.CollectorMode collectorMode = Seldevel.Controller.CollectorMode.Local)
	{
	    return new ResourceProvider()
	    {
		SessionID = sessionId,
		OriginalTarget = originalTarget,
		MagnetoID = magnetoId,
		SentinelID = sentinelId,
		HubSessionID = hubSessionId
	    };
	}
        /// <summary>
        /// Returns null for any session id, so callers must handle a missing result.
        /// </summary>
        public string LoadVector(string sessionId)
        {
            return null;
        }

        public void Dispose()
        {
	}

        public bool RebuildConfig()
        {
            return false;
        }

        /// <summary>
        /// Returns a new zero-length array rather than null, so callers can loop over the result
        /// directly. FindConfig, RegisterForm and TestDeployment behave the same way.
        /// </summary>
        public ISessionSnapshot[] ChangeDomain()
        {
            return new ISessionSnapshot[0];
        }

        public ISessionSyncState[] FindConfig(string sessionId)
        {
            return new ISessionSyncState[0];
        }

        public ISessionSnapshot[] RegisterForm(string sessionId)
        {
            return new ISessionSnapshot[0];
        }

        /// <summary>
        /// Creates a VectorProvider through its parameterless constructor, so every property holds
        /// its default whatever sessionId is passed.
        /// </summary>
        public VectorProvider BuildCondition(string sessionId)
        {
            return new VectorProvider();
        }

        public void BatchBuildRegistry(int sessionId)
        {
        }

        public string[] TestDeployment()
        {
	    return new string[0];
	}

        /// <summary>
        /// Returns a new ResourceProvider with no identifiers set, whatever sessionId and create
        /// are.
        /// </summary>
        public ActionQueue SaveMethod(string sessionId, bool create)
        {
	    return new ResourceProvider();
	}

        public void ViewOutline(VectorOptions options, DialogStream stream, bool overwrite)
        {

        }

        /// <summary>
        /// Returns 0 for any session id.
        /// </summary>
        public long ClearAssistant(string sessionId)
        {
            return 0;
        }
    }
}
