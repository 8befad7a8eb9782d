/*
 * A lazily created singleton that periodically calls QuoteDirectory on registered NodeStream
 * objects. A timer fires every five seconds on a thread-pool thread. Each tick walks the
 * registration list under a lock, calls each live target and drops entries whose targets were
 * garbage-collected, so registering an object never keeps it alive. Exceptions from a sweep go to
 * subscribers of the QuoteDirectory event, whose add and remove accessors update the handler
 * delegate with a compare-and-swap loop rather than a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CoreLib
{
    public class QueueToken
    {
        /// <summary>
        /// Declared volatile so the double-checked creation in AllocateDirectory hands other
        /// threads a fully constructed instance.
        /// </summary>
        private static volatile QueueToken instance;
        private Action<Exception> errorHandlers;
        /// <summary>
        /// Holding weak references lets registered objects be collected; dead entries are pruned on
        /// the next tick.
        /// </summary>
        private readonly List<WeakReference<NodeStream>> items = new List<WeakReference<NodeStream>>();
        private readonly object syncRoot = new object();
        private readonly TimeSpan interval = TimeSpan.FromSeconds(5);
        private const int IntervalSeconds = 5;
        /// <summary>
        /// Keeping the Timer in a field holds a reference to it; a System.Threading.Timer with no
        /// references can be collected and stop firing.
        /// </summary>
        private Timer timer;
        private QueueToken()
        {
            // The timer starts with the singleton. The first callback comes after one interval and
            // then one per interval, and OnTimer ignores the state argument.
            this.timer = new Timer(this.OnTimer, 0, this.interval, this.interval);
        }

        public event Action<Exception> QuoteDirectory
        {
            add
            {
                Action<Exception> current = errorHandlers;
                Action<Exception> previous;
                do
                {
                    previous = current;
                    // Each attempt combines the new handler with the snapshot. CompareExchange
                    // installs the result only if no other thread changed the field in the
                    // meantime; otherwise the loop retries with the newer value.
                    Action<Exception> combined = MethodStack.QuoteDirectory((Action<Exception>)Delegate.Combine(previous, value));
                    current = Interlocked.CompareExchange(ref errorHandlers, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                Action<Exception> current = errorHandlers;
                Action<Exception> previous;
                do
                {
                    previous = current;
                    Action<Exception> remaining = MethodStack.QuoteDirectory((Action<Exception>)Delegate.Remove(previous, value));
                    current = Interlocked.CompareExchange(ref errorHandlers, remaining, previous);
                }
                while (current != previous);
            }
        }
        private static object instanceLock = new object();

        public static QueueToken AllocateDirectory
        {
            get
            {
                // The outer check avoids taking the lock once the instance exists. The inner check
                // stops two threads that both saw null from each building an instance.
                if (QueueToken.instance == null)
                {
                    lock (QueueToken.instanceLock)
                    {
                        if (QueueToken.instance == null)
                        {
                            QueueToken.instance = new QueueToken();
                        }
                    }
                }
                return QueueToken.instance;
            }
        }

        public void PublishAssembly(NodeStream stream)
        {
            // Registration blocks while a sweep is running, because both use syncRoot.
            object syncRoot = this.syncRoot;
            lock (syncRoot)
            {
                this.items.Add(new WeakReference<NodeStream>(stream));
            }
        }

        private void RefreshAll()
        {
            try
            {
                lock (this.syncRoot)
                {
                    if (!this.items.Any<WeakReference<NodeStream>>())
                    {
                        return;
                    }
                    // Dead entries are gathered separately and removed after the loop, because
                    // removing from items during the foreach would throw.
                    List<WeakReference<NodeStream>> list = new List<WeakReference<NodeStream>>();
                    foreach (WeakReference<NodeStream> weakReference in this.items)
                    {
                        NodeStream nodeStream;
                        if (weakReference.TryGetTarget(out nodeStream))
                        {
                            // If one target throws, the rest of this sweep, including pruning, is
                            // skipped and the exception goes to the handlers.
                            nodeStream.QuoteDirectory();
                        }
                        else
                        {
                            list.Add(weakReference);
                        }
                    }
                    foreach (WeakReference<NodeStream> item in list)
                    {
                        this.items.Remove(item);
                    }
                }
            }
            catch (Exception obj)
            {
                // Handler exceptions are swallowed so they cannot escape onto the timer's
                // thread-pool thread, where an unhandled exception would end the process.
                try
                {
                    // The field is read once, so a concurrent remove cannot clear it between the
                    // null check and the call.
                    Action<Exception> action = this.errorHandlers;
                    if (action != null)
                    {
                        action(obj);
                    }
                }
                catch
                {
                }
            }
        }

        private void OnTimer(object state)
        {
            this.RefreshAll();
        }
    }
}
