/*
 * A keyed cache whose entries age out by the time of their last write. Values live in a dictionary
 * while a priority queue orders keys by their last create or update time, with the earliest at the
 * front. QuoteDirectory pops keys from the front while PaneInfo.QuoteDirectory holds for the front
 * timestamp against now minus maxAge. Every method takes the write lock, so the operations run one
 * at a time.
 */
using System;
using System.Collections.Generic;
using Priority_Queue;
using System.Threading;

namespace CoreLib
{
    public class PcitureTable<TKey, TValue> : NodeStream
    {
        private readonly TimeSpan maxAge;

        private readonly SimplePriorityQueue<TKey, DateTimeOffset> queue;

        private readonly Dictionary<TKey, TValue> values;

        /// <summary>
        /// Only write locks are taken; none of the methods use a read lock.
        /// </summary>
        private readonly ReaderWriterLockSlim rwLock;

        public PcitureTable(TimeSpan maxAge)
        {
            this.rwLock = new ReaderWriterLockSlim();
            this.values = new Dictionary<TKey, TValue>();
            this.maxAge = maxAge;
            this.queue = new SimplePriorityQueue<TKey, DateTimeOffset>();
        }

        /// <summary>
        /// The create and update callbacks run inside the write lock. They must not call back into
        /// this cache, because a default ReaderWriterLockSlim throws on recursive entry.
        /// </summary>
        public TValue AllocateDirectory(TKey key, Func<TKey, TValue> create, Func<TKey, TValue, TValue> update)
        {
            this.rwLock.EnterWriteLock();
            TValue result;
            try
            {
                TValue value;
                if (this.values.TryGetValue(key, out value))
                {
                    value = update(key, value);
                    this.values[key] = value;
                    // Refreshing the priority moves the key back in expiry order, so an update
                    // also extends the entry's lifetime.
                    this.queue.UpdatePriority(key, DateTimeOffset.UtcNow);
                }
                else
                {
                    value = create(key);
                    // If create or update throws, neither the dictionary nor the queue changes, so
                    // the two stay in step.
                    this.values.Add(key, value);
                    this.queue.Enqueue(key, DateTimeOffset.UtcNow);
                }
                result = value;
            }
            finally
            {
                this.rwLock.ExitWriteLock();
            }
            return result;
        }

        public void PublishAssembly()
        {
            this.rwLock.EnterWriteLock();
            try
            {
                this.queue.Clear();
                this.values.Clear();
            }
            finally
            {
                this.rwLock.ExitWriteLock();
            }
        }

        public void QuoteDirectory()
        {
            this.rwLock.EnterWriteLock();
            try
            {
                // The cutoff is computed once per sweep; with a maxAge of 10 minutes it is the
                // current UTC time minus 10 minutes.
                DateTimeOffset t = DateTimeOffset.UtcNow.Subtract(this.maxAge);
                // The loop stops at the first key that fails the test. Because the queue is
                // ordered by time, later keys behind it are not examined.
                while (this.queue.Count > 0 && PaneInfo.QuoteDirectory(this.queue.GetPriority(this.queue.First), t))
                {
                    TKey key = this.queue.Dequeue();
                    this.values.Remove(key);
                }
            }
            finally
            {
                this.rwLock.ExitWriteLock();
            }
        }
    }
}
