/*
 * Looks up host names for IP addresses through a shared resolver and collapses concurrent requests
 * for the same address into one task. The pending map holds the in-flight task for each address,
 * and callers that find an entry get that task. A caller that misses schedules the lookup,
 * registers it and attaches a continuation that removes the entry when the task finishes. Later
 * calls for that address then start a fresh lookup.
 */
namespace CoreLib
{
    using global::System;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Net;
    using global::System.Threading.Tasks;

    public static class DockingPaneTable
    {
        private static ConcurrentDictionary<IPAddress, Task<string>> pending = new ConcurrentDictionary<IPAddress, Task<string>>();
        private static Utils.SolutionEditorDirectoryTable resolver = new Utils.SolutionEditorDirectoryTable(SymbolList.QuoteDirectory(55543), 40, TimeSpan.FromSeconds(15.0));

        private static object syncRoot = new object();

        public static Task<string> QuoteDirectory(BuilderToken builder, IPAddress address)
        {
            DockingPaneTable.ResolveScope scope = new DockingPaneTable.ResolveScope();
            scope.builder = builder;
            scope.address = address;
            Task<string> task;
            // The lock-free check serves callers whose address already has a task; the lock only
            // serialises callers that missed.
            if (!DockingPaneTable.pending.TryGetValue(scope.address, out task))
            {
                lock (DockingPaneTable.syncRoot)
                {
                    task = DockingPaneTable.resolver.DisposeAddin<string>(new Func<string>(scope.Resolve));
                    // When TryAdd fails because a task for the address is already registered, the
                    // new task is still returned but gets no removal continuation.
                    if (DockingPaneTable.pending.TryAdd(scope.address, task))
                    {
                        var action = task.ContinueWith(new Action<Task<string>>(scope.Remove));
                    }
                    return task;
                }
            }
            return task;
        }

        private sealed class ResolveScope
        {
            public BuilderToken builder;
            public IPAddress address;
            public ResolveScope()
            {
            }

            internal string Resolve()
            {
                // Passes false as throwOnError. With BitmapContext's implementation a failed
                // reverse lookup gives an empty array, which FirstOrDefault turns into null.
                return this.builder.QuoteDirectory(this.address, false).FirstOrDefault<string>();
            }

            internal void Remove(Task<string> completed)
            {
                bool flag;
                Task<string> task;
                // Runs whether the lookup succeeded, faulted or was cancelled, because
                // ContinueWith is given no continuation options.
                flag = DockingPaneTable.pending.TryRemove(this.address, out task);
            }
        }
    }
}
