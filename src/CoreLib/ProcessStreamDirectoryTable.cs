using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// The table of host rows behind ViewTable: every read and change is made under one lock, and
    /// each query returns a copy, so callers may go on while rows change.
    /// </summary>
    internal class ProcessStreamDirectoryTable<T> where T : class
    {
        private readonly List<T> rows = new List<T>();

        /// <summary>All rows, in their current order.</summary>
        public List<T> QuoteDirectory()
        {
            lock (rows)
                return rows.ToList();
        }

        /// <summary>Reads a value off the whole table; true when it was read.</summary>
        public bool ViewOutline<TResult>(Func<List<T>, TResult> read, out TResult result)
        {
            lock (rows)
                result = read(rows);
            return true;
        }

        /// <summary>The first row that matches, or null.</summary>
        public T RebuildConfig(Func<T, bool> match)
        {
            lock (rows)
                return rows.FirstOrDefault(match);
        }

        /// <summary>Whether any row matches.</summary>
        public bool ClearAssistant(Func<T, bool> match)
        {
            lock (rows)
                return rows.Any(match);
        }

        /// <summary>Every row that matches.</summary>
        public List<T> FindConfig(Func<T, bool> match)
        {
            lock (rows)
                return rows.Where(match).ToList();
        }

        public void TestDeployment(T row)
        {
            lock (rows)
                rows.Remove(row);
        }

        /// <summary>
        /// The rows that match; when none do, the rows the factory builds are added and returned.
        /// </summary>
        public List<T> PublishAssembly(Func<T, bool> match, Func<T[]> create)
        {
            lock (rows)
            {
                List<T> found = rows.Where(match).ToList();
                if (found.Count == 0)
                {
                    found.AddRange(create());
                    rows.AddRange(found);
                }
                return found;
            }
        }

        /// <summary>The largest value over the rows, or the default with no rows.</summary>
        public TValue SaveMethod<TValue>(Func<T, TValue> value)
        {
            lock (rows)
                return rows.Count == 0 ? default(TValue) : rows.Max(value);
        }

        /// <summary>Sorts the rows; true when their order changed.</summary>
        public bool DisconnectImage(IComparer<T> comparer)
        {
            lock (rows)
            {
                List<T> sorted = rows.OrderBy(r => r, comparer).ToList();
                if (sorted.SequenceEqual(rows))
                    return false;
                rows.Clear();
                rows.AddRange(sorted);
                return true;
            }
        }
    }
}
