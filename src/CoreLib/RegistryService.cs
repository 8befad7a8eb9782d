/*
 * Stores and serves per-session measurement data kept in SQLite. MethodToken writes a session's
 * rows inside a transaction through m_dbTable.PublishAssembly and reads them through
 * m_dbTable.QuoteDirectory. After each write it drops its cached ControlContext and raises a
 * private change event. PartitionDictionary objects handed out by ViewOutline listen for that
 * event and clear their time-limited per-host cache when their own session changes. Reads flow
 * from PartitionDictionary.PublishAssembly into MethodToken.AllocateDirectory, which binds date,
 * session and host parameters and turns each row into a ConnectionType through ReadDataPoints.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Utils;

namespace CoreLib
{
	/// <summary>
	/// Event argument for m_onSessionChange; it carries the id of the session whose stored data was
	/// changed.
	/// </summary>
	public class RegistryService: EventArgs
    {
        private Int32 m_sessionDbID;

		public RegistryService()
		{
		}
        public Int32 SessionDbID
        {
            get { return m_sessionDbID; }
            set { m_sessionDbID = value; }
        }
    }
    /// <summary>
    /// Runs session writes and reads on the database and keeps a per-session cache of
    /// ControlContext objects, which RemoveCachedSession invalidates after every write.
    /// </summary>
    public class MethodToken: RegistryProvider, ResourceType
    {
        // Constants
        private const Int32 NumCachedSessions = 100;

        // Member Variables
        private readonly DatabaseTable<SqliteConnection> m_dbTable;
        private readonly Action<Exception> m_logError;
        /// <summary>
        /// Keyed by session id. Entries are added in PublishAssembly and removed only in
        /// RemoveCachedSession, so a cached context stays until that session is written again.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, ControlContext> m_cachedSessions = new ConcurrentDictionary<Int32, ControlContext>();

        public MethodToken(DatabaseTable<SqliteConnection> dbTable, Action<Exception> logError)
        {
            m_dbTable = dbTable;
            m_logError = logError;
        }

        /// <summary>
        /// Raised only by RemoveCachedSession; the handlers attached by ViewOutline are its
        /// subscribers.
        /// </summary>
        private event EventHandler<RegistryService> m_onSessionChange;
        /// <summary>
        /// TryRemove does nothing for an id that is not cached, so subscribers are notified even
        /// when no context was cached.
        /// </summary>
        private void RemoveCachedSession(Int32 sessionDbID)
        {
            // Remove the session from our collection
            m_cachedSessions.TryRemove(sessionDbID, out _);

            // Trigger the Session-Change Event, if it has been subscribed
            m_onSessionChange?.Invoke(this, new RegistryService() { SessionDbID = sessionDbID });
        }

        /// <summary>
        /// Runs three statements for one session inside a single transaction.
        /// </summary>
        public void QuoteDirectory(Int32 sessionDbID)
        {
            // The cache entry is dropped and subscribers are told after the delete runs, so a
            // reader cannot repopulate the cache from rows that are about to disappear.
            m_dbTable.PublishAssembly(conn =>
            {
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (var cmd = conn.CreateCommand())
                        {
                            // The parameter is added once and stays on the command while
                            // CommandText is swapped, so all three statements use the same session
                            // id.
                            cmd.Parameters.AddWithValue(SymbolList.QuoteDirectory(9560), sessionDbID);

                            cmd.CommandText = SymbolList.QuoteDirectory(76820);
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = SymbolList.QuoteDirectory(77296);
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = SymbolList.QuoteDirectory(77568);
                            cmd.ExecuteNonQuery();

                            // Commit is reached only after all three statements succeed; an
                            // exception from any of them skips it.
                            trans?.Commit();
                        }
                    }
                    catch
                    {
                        trans?.Rollback();
                        // The bare throw rethrows the original exception, so the cache removal
                        // below is skipped when the write fails.
                        throw;
                    }
                }
            });
            // Runs only after the callback has returned without an exception.
            RemoveCachedSession(sessionDbID);
        }

        /// <summary>
        /// Reads rows until Read returns false, so an empty reader yields an empty list. Column 9
        /// is an Int64 passed to ToolboxQueueDirectoryTable.BuildCondition for the constructor.
        /// Columns 0 to 8 are read by position: latency average, minimum and maximum, the sent,
        /// lost and host counts, jitter and two flags.
        /// </summary>
        private List<SymbolResolver> ReadDataPoints(System.Data.Common.DbDataReader table)
        {
            var toReturn = new List<SymbolResolver>();

            while (table.Read())
            {
                var newDataPoint = new ConnectionType(ToolboxQueueDirectoryTable.BuildCondition(table.GetInt64(9)))
                {
                    LatencyAverage = table.GetFloat(0),
                    LatencyMinimum = table.GetFloat(1),
                    LatencyMaximum = table.GetFloat(2),
                    SentCount = (Int32)table.GetInt64(3),
                    LostCount = (Int32)table.GetInt64(4),
                    HostDbID = (Int32)table.GetInt64(5),
                    Jitter = table.GetFloat(6),
                    HasStartStop = table.GetBoolean(7),
                    HasNonParticipating = table.GetBoolean(8),
                };

                toReturn.Add(newDataPoint);
            }
            return toReturn;
        }

        /// <summary>
        /// Queries DB for the specified session's data.
        /// </summary>
        public List<SymbolResolver> AllocateDirectory(Int32 sessionID, Int32 hostID, DateTime start, DateTime end)
        {
            // The reader is consumed inside the using block, so all rows are read before
            // AssistantOptions is disposed.
            return m_dbTable.QuoteDirectory(conn =>
            {
                using (var data = new AssistantOptions(conn))
                {
                    // Both dates go through ToolboxQueueDirectoryTable.ViewOutline before they are
                    // bound as query values.
                    data.StartDateParam.Value = ToolboxQueueDirectoryTable.ViewOutline(start);
                    data.EndDataParam.Value = ToolboxQueueDirectoryTable.ViewOutline(end);
                    data.SessionDbIDParam.Value = sessionID;
                    data.HostDbIDParam.Value = hostID;

                    var table = data.ViewOutline();
                    return ReadDataPoints(table);
                }
            });
        }

        public ControlContext PublishAssembly(Int32 sessionID)
        {
            // The second argument is a ready value, not a factory. So m_dbTable.QuoteDirectory
            // runs and builds a ControlContext on every call. GetOrAdd then returns the already
            // cached instance, if one exists, and the new one is discarded.
            return m_cachedSessions.GetOrAdd(sessionID, m_dbTable.QuoteDirectory<ControlContext>(conn => new ControlContext(sessionID, this, conn)));
        }

        /// <summary>
        /// Uses the caller's connection and does not open a transaction of its own. The interval is
        /// bound in whole milliseconds, so TimeSpan.FromSeconds(1.5) becomes 1500.
        /// </summary>
        public Int32? ChangeDomain(SqliteConnection conn, Int32 sessionID, TimeSpan preserveInterval)
        {
            // Build the Query
            Int32 checkMS = (Int32)preserveInterval.TotalMilliseconds;

            using (var fetch = conn.CreateCommand())
            {
                fetch.CommandText = SymbolList.QuoteDirectory(9360);
                fetch.Parameters.AddWithValue(SymbolList.QuoteDirectory(9560), sessionID);
                fetch.Parameters.AddWithValue(SymbolList.QuoteDirectory(9585), checkMS);
                var result = fetch.ExecuteScalar();
                fetch.Parameters.Clear();
                // A null or DBNull scalar becomes null.
                return (result == null || result is DBNull) ? default(Int32?) : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Works on a command owned by the caller. It sets the text and parameters, executes, and
        /// then clears the parameters so the caller can reuse the command. The returned number
        /// comes from DomainInvoker.QuoteDirectory on that command's connection.
        /// </summary>
        public Int32 ClearAssistant(SqliteCommand cmd, Int32 sessionID, TimeSpan preserveInterval)
        {
            Int32 checkMS = (Int32)preserveInterval.TotalMilliseconds;

            cmd.CommandText = SymbolList.QuoteDirectory(9608);
            cmd.Parameters.AddWithValue(SymbolList.QuoteDirectory(9560), sessionID);
            cmd.Parameters.AddWithValue(SymbolList.QuoteDirectory(9585), checkMS);
            cmd.ExecuteNonQuery();
            // Without this, reusing cmd would fail or bind stale values when the same parameter
            // names are added again.
            cmd.Parameters.Clear();

            return DomainInvoker.QuoteDirectory(cmd.Connection);
        }

        /// <summary>
        /// Applies the added chunks and the removed chunk ids for one session in a single
        /// transaction through SetReaderData.
        /// </summary>
        public void DisposeAddin(Int32 sessionDbID, DateTime start, TimeSpan coalesceMargin, IEnumerable<SymbolResolver> addedChunks, IEnumerable<Int32> removedChunkIds)
        {
            // The cache is invalidated after the write, for the same reason as in QuoteDirectory.
            // A failed write is rolled back and the error is passed on to the caller.
            m_dbTable.PublishAssembly(conn =>
            {
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (var data = new SetReaderData(sessionDbID, start, coalesceMargin, addedChunks, removedChunkIds, conn))
                        {
                            // SetReaderData.QuoteDirectory does the actual writing. It is disposed
                            // before the commit, so its resources are released while the
                            // transaction is still open.
                            data.QuoteDirectory();
                        }
                        trans?.Commit();
                    }
                    catch
                    {
                        trans?.Rollback();
                        throw;
                    }
                }
            });
            RemoveCachedSession(sessionDbID);
        }

        /// <summary>
        /// Hands out a PartitionDictionary with this instance as its provider. A change to its
        /// session clears that object's cache.
        /// </summary>
        public DriveList ViewOutline(Int32 sessionDbID)
        {
            var session = new PartitionDictionary(sessionDbID, this);
            // The handler holds the subscription weakly, as QueueToken holds its cache, and
            // unsubscribes itself at the first change after the client has let it go.
            var sessionRef = new WeakReference<PartitionDictionary>(session);
             
            // Define the Event Handler
            EventHandler<RegistryService> OnSessionChangeHandler = null;
            OnSessionChangeHandler = (s, e) =>
            {
                // The target has been collected, so the handler detaches itself. Until some change
                // event fires, the dead handler stays attached.
                if (!sessionRef.TryGetTarget(out var subscription))
                {
                    this.m_onSessionChange -= OnSessionChangeHandler;
                    return;
                }
                // Only a change to this subscription's own session clears its cache; changes to
                // other sessions leave it untouched.
                if (subscription.QuoteDirectory == e.SessionDbID)
                {
                    subscription.AllocateDirectory();
                }
            };

            // Register for Global Session-Change Events automatically, at Subscription
            this.m_onSessionChange += OnSessionChangeHandler;

            // Return the Subscription to the Client
            return session;
        }
    }

    /// <summary>
    /// Per-session view that caches query results per host for CachingDurationMinutes.
    /// MethodToken's change event clears the cache.
    /// </summary>
    public class PartitionDictionary: DriveList
    {
        private readonly Int32 m_sessionId;
        private readonly PcitureTable<Int32, FileToken> m_dataPointCache;
        private readonly RegistryProvider m_provider;
        private const Int32 CachingDurationMinutes = 6;

        public PartitionDictionary(Int32 sessionId, RegistryProvider provider)
        {
            m_sessionId = sessionId;
            m_dataPointCache = new PcitureTable<Int32, FileToken>(TimeSpan.FromMinutes(CachingDurationMinutes));
            QueueToken.AllocateDirectory.PublishAssembly(m_dataPointCache);

            m_provider = provider;
        }

        public Int32 QuoteDirectory
        {
            get { return m_sessionId; }
        }

        /// <summary>
        /// Called by the handler wired in MethodToken.ViewOutline when this session's data is
        /// rewritten.
        /// </summary>
        public void AllocateDirectory()
        {
            // Invalidates the Cache when the Validation changes on the Host
            m_dataPointCache.PublishAssembly();
        }

        /// <summary>
        /// Returns the results from the database in a local cache that decays at regular intervals.
        /// </summary>
        public List<SymbolResolver> PublishAssembly(Int32 hostDbId, DateTime start, DateTime end)
        {
            // The first lambda builds an entry for a host with no cached entry, querying the
            // provider for exactly start to end. The second lambda receives the existing entry. It
            // replaces the entry with a fresh query for the new range when either date check on
            // the stored Start or End returns true, and otherwise reuses the entry.
            var fileToken = m_dataPointCache.AllocateDirectory(hostDbId, hostID => new FileToken ()
                                        {
                                            DataPoints = m_provider.AllocateDirectory(m_sessionId, hostDbId, start, end),
                                            Start = start,
                                            End = end,
                                        },
                                                    (hostID, fileToken) =>
                                            {
                                                // The stored range is compared with the requested
                                                // one. A replacement entry records the new start and
                                                // end, so later requests are compared against that
                                                // range.
                                                if (DriveTree.QuoteDirectory(fileToken.Start, start) || SolutionAttribute.QuoteDirectory(fileToken.End, end))
                                                {
                                                    return new FileToken ()
                                                    {
                                                        DataPoints = m_provider.AllocateDirectory(m_sessionId, hostDbId, start, end),
                                                        Start = start,
                                                        End = end,
                                                    };
                                                }
                                                return fileToken;
                                            });

            // Build the resulting subset
            var result = new List<SymbolResolver>(fileToken.DataPoints.Count);
            foreach (var dataPoint in fileToken.DataPoints)
            {
                // Validate Date, as we might return an expanded cached set
                if (PluginResolver.QuoteDirectory(dataPoint.Timestamp, start) && ConditionTable.QuoteDirectory(dataPoint.Timestamp, end))
                {
                    result.Add(dataPoint);
                }
            }
            return result;
        }

        /// <summary>
        /// Cache entry that pairs the fetched points with the range they were fetched for.
        /// PublishAssembly uses that range to decide whether to reuse or refetch.
        /// </summary>
        private class FileToken
        {
            private List<SymbolResolver> m_dataPoints;
            private DateTime m_start;
            private DateTime m_end;

            public FileToken()
            {
            }
            public List<SymbolResolver> DataPoints
            {
                get { return m_dataPoints; }
                set { m_dataPoints = value; }
            }
            public DateTime Start
            {
                get { return m_start; }
                set { m_start = value; }
            }
            public DateTime End
            {
                get { return m_end; }
                set { m_end = value; }
            }
        }
    }
}
