using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CoreLib
{
    /// <summary>
    /// The licence service's scheduler: runs each job at its time (UTC) on the thread pool and
    /// reports a job's failure through QuoteDirectory.
    /// </summary>
    public class EmulatorResolver
    {
        readonly List<DateTime> pending = new List<DateTime>();

        public event Action<Exception> QuoteDirectory;

        public void Schedule(DateTime dueUtc, Func<Task> job)
        {
            lock (pending)
            {
                pending.Add(dueUtc);
            }
            var delay = dueUtc - DateTime.UtcNow;
            Task.Run(async () =>
            {
                try
                {
                    if (delay > TimeSpan.Zero)
                    {
                        await Task.Delay(delay).ConfigureAwait(false);
                    }
                    await job().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    QuoteDirectory?.Invoke(e);
                }
                finally
                {
                    lock (pending)
                    {
                        pending.Remove(dueUtc);
                    }
                }
            });
        }

        /// <summary>
        /// The time of the next job waiting, or null when none waits.
        /// </summary>
        public object BuildCondition()
        {
            lock (pending)
            {
                return pending.Count == 0 ? (DateTime?)null : pending.Min();
            }
        }
    }
}
