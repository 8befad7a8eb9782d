using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    public static class ClientSiteDirectoryTable
    {
        /// <summary>
        /// Runs the work on the thread pool and waits for it at most logMap. Cancellation throws
        /// OperationCanceledException, the time limit TimeoutException; the work's own exception
        /// passes through.
        /// </summary>
        public static async Task<T> QuoteDirectory<T>(Func<T> currentFilter, TimeSpan logMap, CancellationToken idToken)
        {
            var work = Task.Run(currentFilter, idToken);
            var done = await Task.WhenAny(work, Task.Delay(logMap, idToken)).ConfigureAwait(false);
            idToken.ThrowIfCancellationRequested();
            if (done != work) throw new TimeoutException();
            return await work.ConfigureAwait(false);
        }
    }
}
