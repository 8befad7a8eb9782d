using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    /// <summary>
    /// Runs blocking work (name lookups) on the thread pool, at most a given number at a time.
    /// Work that waits longer than the time limit for a free slot fails with TimeoutException; a
    /// zero limit waits without end.
    /// </summary>
    public class SolutionEditorDirectoryTable : IDisposable
    {
        private readonly SemaphoreSlim slots;
        private readonly TimeSpan timeout;

        public SolutionEditorDirectoryTable(string name, int maxConcurrent, TimeSpan timeout)
        {
            Name = name;
            slots = new SemaphoreSlim(maxConcurrent, maxConcurrent);
            this.timeout = timeout;
        }

        public string Name { get; }

        public Task<T> DisposeAddin<T>(Func<T> currentFilter)
        {
            return Task.Run(async () =>
            {
                if (!await slots.WaitAsync(timeout > TimeSpan.Zero ? timeout : Timeout.InfiniteTimeSpan).ConfigureAwait(false))
                    throw new TimeoutException(Name);
                try { return currentFilter(); }
                finally { slots.Release(); }
            });
        }

        /// <summary>Nothing to release: work still running finishes on the pool.</summary>
        public void Dispose()
        {
        }
    }
}
