using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// The session store used when persistence is on: one SQLite file in the database folder
    /// holding sessions, squads, aggregated data points and alert configurations. Errors are raised
    /// through QuoteDirectory and the call returns its empty answer.
    /// </summary>
    public class SessionStore : ServerType
    {
        private const string SessionColumns = @"ID, SessionID, OriginalTarget, MagnetoID, SentinelID, HubSessionID, HubSentinelID,
            CollectorMode, PersistenceMode, DynamicDnsMode, AdHocLoadCycles, SampleCount, StartTime, EndTime";

        private readonly MethodSite db;
        private readonly FormSet alerts;
        private readonly SquadStore squads;
        private readonly MethodToken aggregates;

        public SessionStore(string databaseFolder)
        {
            db = SessionDatabase.Open(databaseFolder);
            alerts = new FormSet(db, RaiseError);
            squads = new SquadStore(db);
            aggregates = new MethodToken(db, RaiseError);
        }

        public event Action<Exception> QuoteDirectory;

        /// <summary>
        /// Raised with the session id when a session becomes persisted.
        /// </summary>
        public event BookmarkSite AllocateDirectory;

        /// <summary>
        /// Raised with the session id when a session is deleted.
        /// </summary>
        public event BookmarkSite PublishAssembly;

        /// <summary>
        /// Raised with the ids of the ad-hoc sessions the clean-up deletes, before they go.
        /// </summary>
        public event SymbolStack DisposeAddin;

        public SolutionFactory AlertConfigStorage => alerts;

        public LineSet SquadStorage => squads;

        public ResourceType AggregateSampleRequests => aggregates;

        /// <summary>
        /// Loads a stored session; a missing one is created when create is set, else null.
        /// </summary>
        public ActionQueue SaveMethod(string sessionID, bool create)
        {
            var session = Guard(() => db.QuoteDirectory(conn => SessionDatabase.Query(conn, ReadSession,
                "SELECT " + SessionColumns + " FROM Sessions WHERE SessionID = @ID COLLATE NOCASE", "@ID", sessionID).FirstOrDefault()));
            return session ?? (create ? DisconnectImage(sessionID, string.Empty) : null);
        }

        /// <summary>
        /// Stores a new ad-hoc session row (or resets the row of the same id) and returns it.
        /// </summary>
        public ActionQueue DisconnectImage(string sessionID, string originalTarget, string magnetoID = "", string sentinelID = "", long hubSentinelID = 0, long hubSessionID = 0, CollectorMode collectorMode = CollectorMode.Local)
        {
            return Guard(() =>
            {
                long now = DateTime.UtcNow.Ticks;
                int id = (int)db.PublishAssembly(conn => SessionDatabase.Scalar(conn, @"
                    INSERT INTO Sessions (SessionID, OriginalTarget, MagnetoID, SentinelID, HubSessionID, HubSentinelID, CollectorMode, PersistenceMode, StartTime, EndTime)
                    VALUES (@ID, @Target, @Magneto, @Sentinel, @HubSession, @HubSentinel, @Mode, @AdHoc, @Now, @Now)
                    ON CONFLICT (SessionID) DO UPDATE SET OriginalTarget = excluded.OriginalTarget, MagnetoID = excluded.MagnetoID,
                        SentinelID = excluded.SentinelID, HubSessionID = excluded.HubSessionID, HubSentinelID = excluded.HubSentinelID,
                        CollectorMode = excluded.CollectorMode, PersistenceMode = excluded.PersistenceMode, AdHocLoadCycles = 0, SampleCount = 0,
                        StartTime = excluded.StartTime, EndTime = excluded.EndTime
                    RETURNING ID;",
                    "@ID", sessionID, "@Target", originalTarget ?? string.Empty, "@Magneto", magnetoID ?? string.Empty, "@Sentinel", sentinelID ?? string.Empty,
                    "@HubSession", hubSessionID, "@HubSentinel", hubSentinelID, "@Mode", (int)collectorMode, "@AdHoc", (int)SessionPersistenceMode.AdHoc, "@Now", now));
                return new DialogStream(id, ViewOutline, SessionPersistenceMode.AdHoc, default, 0)
                {
                    SessionID = sessionID,
                    OriginalTarget = originalTarget,
                    MagnetoID = magnetoID,
                    SentinelID = sentinelID,
                    HubSessionID = hubSessionID,
                    HubSentinelID = hubSentinelID,
                    CollectorMode = collectorMode,
                    StartDateTime = new DateTime(now, DateTimeKind.Utc),
                    EndTimeAtLoaded = new DateTime(now, DateTimeKind.Utc),
                };
            });
        }

        public ISessionSnapshot[] ChangeDomain()
        {
            return Guard(() => Snapshots("1 = 1")) ?? new ISessionSnapshot[0];
        }

        /// <summary>
        /// The number of trace samples recorded for the session.
        /// </summary>
        public long ClearAssistant(string sessionID)
        {
            return Guard(() => db.QuoteDirectory(conn => SessionDatabase.Scalar(conn,
                "SELECT SampleCount FROM Sessions WHERE SessionID = @ID COLLATE NOCASE", "@ID", sessionID)));
        }

        /// <summary>
        /// The hub sync state of the session: its hub ids.
        /// </summary>
        public ISessionSyncState[] FindConfig(string sessionID)
        {
            return Guard(() => db.QuoteDirectory(conn => SessionDatabase.Query<ISessionSyncState>(conn, r => new NetworkAttribute
            {
                SessionUniqueID = r.GetString(0),
                HubSessionID = r.GetInt64(1),
                HubSentinelID = r.GetInt64(2),
            }, "SELECT SessionID, HubSessionID, HubSentinelID FROM Sessions WHERE SessionID = @ID COLLATE NOCASE", "@ID", sessionID).ToArray()))
                ?? new ISessionSyncState[0];
        }

        /// <summary>
        /// The stored sessions traced for the given Magneto id.
        /// </summary>
        public ISessionSnapshot[] RegisterForm(string magnetoID)
        {
            return Guard(() => Snapshots("MagnetoID = @ID", "@ID", magnetoID)) ?? new ISessionSnapshot[0];
        }

        public bool RebuildConfig()
        {
            return Guard(() => db.QuoteDirectory(conn => SessionDatabase.Scalar(conn, "SELECT EXISTS (SELECT 1 FROM Sessions)") != 0));
        }

        public VectorProvider BuildCondition(string sessionID)
        {
            return Guard(() => Snapshots("SessionID = @ID COLLATE NOCASE", "@ID", sessionID).FirstOrDefault());
        }

        /// <summary>
        /// Ad-hoc clean-up: every ad-hoc session counts one more load cycle, and those that reach
        /// the threshold are announced through DisposeAddin and deleted.
        /// </summary>
        public void BatchBuildRegistry(int deleteThreshold)
        {
            var expired = Guard(() => db.PublishAssembly(conn =>
            {
                SessionDatabase.Execute(conn, "UPDATE Sessions SET AdHocLoadCycles = AdHocLoadCycles + 1 WHERE PersistenceMode = @AdHoc;",
                    "@AdHoc", (int)SessionPersistenceMode.AdHoc);
                return SessionDatabase.Query(conn, r => r.GetString(0),
                    "SELECT SessionID FROM Sessions WHERE PersistenceMode = @AdHoc AND AdHocLoadCycles >= @Threshold;",
                    "@AdHoc", (int)SessionPersistenceMode.AdHoc, "@Threshold", deleteThreshold);
            }));
            if (expired == null || expired.Count == 0)
                return;
            DisposeAddin?.Invoke(expired);
            foreach (var sessionID in expired)
                LoadVector(sessionID);
        }

        /// <summary>
        /// Deletes a stored session with its aggregated data and squad links. Returns null when
        /// done, else the message saying the session was never persisted.
        /// </summary>
        public string LoadVector(string sessionID)
        {
            var session = BuildCondition(sessionID);
            if (session == null)
                return new SessionHasNotBeenPersistedException().Message;
            Guard(() => { aggregates.QuoteDirectory((int)session.DbID); return true; });
            Guard(() => db.PublishAssembly(conn => SessionDatabase.Execute(conn, @"
                DELETE FROM AggregateSamples WHERE SessionID = @DbID;
                DELETE FROM SquadSummaryEntries WHERE SessionID = @ID;
                DELETE FROM SquadSessions WHERE SessionID = @ID;
                DELETE FROM Sessions WHERE ID = @DbID;", "@DbID", session.DbID, "@ID", session.SessionID)));
            PublishAssembly?.Invoke(session.SessionID);
            return null;
        }

        /// <summary>
        /// Database integrity: the lines SQLite's integrity check reports ("ok" when sound).
        /// </summary>
        public string[] TestDeployment()
        {
            return Guard(() => db.QuoteDirectory(conn => SessionDatabase.Query(conn, r => r.GetString(0), "PRAGMA integrity_check;").ToArray()))
                ?? new string[0];
        }

        /// <summary>
        /// Runs a session's write under the store's write lock; a newly persisted session is
        /// announced through AllocateDirectory.
        /// </summary>
        public void ViewOutline(VectorOptions persist, DialogStream session, bool newlyPersisted)
        {
            if (Guard(() => { db.PublishAssembly(conn => persist(conn)); return true; }) && newlyPersisted)
                AllocateDirectory?.Invoke(session.SessionID);
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
        }

        private VectorProvider[] Snapshots(string where, params object[] values)
        {
            return db.QuoteDirectory(conn => SessionDatabase.Query(conn, r =>
            {
                var snapshot = new VectorProvider(r.GetInt64(0), r.GetString(1), new DateTime(r.GetInt64(12), DateTimeKind.Utc), new DateTime(r.GetInt64(13), DateTimeKind.Utc),
                    r.GetString(2), r.GetString(2), null, (SessionPersistenceMode)r.GetInt32(8), r.GetInt32(10), r.GetInt32(11),
                    (Seldevel.Controller.DynamicDnsMode)r.GetInt32(9), r.GetString(3), r.GetString(4), r.GetInt64(6), r.GetInt64(5), (CollectorMode)r.GetInt32(7));
                snapshot.HasSamples = snapshot.SampleCount > 0;
                return snapshot;
            }, "SELECT " + SessionColumns + " FROM Sessions WHERE " + where + " ORDER BY ID", values).ToArray());
        }

        private DialogStream ReadSession(SqliteDataReader r)
        {
            return new DialogStream(r.GetInt32(0), ViewOutline, (SessionPersistenceMode)r.GetInt32(8), (Seldevel.Controller.DynamicDnsMode)r.GetInt32(9), r.GetInt32(10))
            {
                SessionID = r.GetString(1),
                OriginalTarget = r.GetString(2),
                MagnetoID = r.GetString(3),
                SentinelID = r.GetString(4),
                HubSessionID = r.GetInt64(5),
                HubSentinelID = r.GetInt64(6),
                CollectorMode = (CollectorMode)r.GetInt32(7),
                StartDateTime = new DateTime(r.GetInt64(12), DateTimeKind.Utc),
                EndTimeAtLoaded = new DateTime(r.GetInt64(13), DateTimeKind.Utc),
            };
        }

        private T Guard<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return default(T);
            }
        }

        private void RaiseError(Exception ex)
        {
            QuoteDirectory?.Invoke(ex);
        }
    }
}
