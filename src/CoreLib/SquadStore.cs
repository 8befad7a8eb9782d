using System;
using System.Linq;
using Microsoft.Data.Sqlite;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// SQLite squad storage: squads, the sessions each squad runs, and its summaries with their
    /// entries. A save with DbID 0 inserts and receives the new row id; any other DbID updates.
    /// </summary>
    public class SquadStore : LineSet
    {
        private readonly DatabaseTable<SqliteConnection> db;

        public SquadStore(DatabaseTable<SqliteConnection> db)
        {
            this.db = db;
        }

        /// <summary>
        /// All squads, oldest first.
        /// </summary>
        public ISquad[] QuoteDirectory()
        {
            return db.QuoteDirectory(conn => SessionDatabase.Query(conn, ReadSquad,
                "SELECT ID, Guid, CreatedTimestamp, Description, IsCurrentlyRunning FROM Squads ORDER BY ID").ToArray());
        }

        /// <summary>
        /// Deletes a squad with its sessions, summaries and summary entries.
        /// </summary>
        public void AllocateDirectory(int squadDbID)
        {
            db.PublishAssembly(conn => SessionDatabase.Execute(conn, @"
                DELETE FROM SquadSummaryEntries WHERE SquadID = @ID;
                DELETE FROM SquadSummaries WHERE SquadID = @ID;
                DELETE FROM SquadSessions WHERE SquadID = @ID;
                DELETE FROM Squads WHERE ID = @ID;", "@ID", squadDbID));
        }

        public void PublishAssembly(ISquad squad)
        {
            db.PublishAssembly(conn =>
            {
                object[] values = { "@ID", squad.DbID, "@Guid", squad.Guid.ToString(), "@Created", squad.CreatedTimestamp.ToUniversalTime().Ticks,
                    "@Description", squad.Description ?? string.Empty, "@Running", squad.IsCurrentlyRunning ? 1 : 0 };
                if (squad.DbID == 0)
                    squad.DbID = (int)SessionDatabase.Scalar(conn, @"INSERT INTO Squads (Guid, CreatedTimestamp, Description, IsCurrentlyRunning)
                        VALUES (@Guid, @Created, @Description, @Running) RETURNING ID;", values);
                else
                    SessionDatabase.Execute(conn, @"UPDATE Squads SET Guid = @Guid, CreatedTimestamp = @Created, Description = @Description,
                        IsCurrentlyRunning = @Running WHERE ID = @ID;", values);
            });
        }

        /// <summary>
        /// The squad with this Guid, or null.
        /// </summary>
        public ISquad BuildCondition(string squadGuid)
        {
            return db.QuoteDirectory(conn => SessionDatabase.Query(conn, ReadSquad,
                "SELECT ID, Guid, CreatedTimestamp, Description, IsCurrentlyRunning FROM Squads WHERE Guid = @Guid COLLATE NOCASE",
                "@Guid", squadGuid).FirstOrDefault());
        }

        public ISquadSession[] DisposeAddin(int squadDbID)
        {
            return db.QuoteDirectory(conn => SessionDatabase.Query<ISquadSession>(conn, r => new SquadSession
            {
                DbID = r.GetInt32(0),
                SquadDbID = r.GetInt32(1),
                SessionID = r.GetString(2),
                ConfigID = r.IsDBNull(3) ? null : r.GetString(3),
                TraceInterval = r.GetInt32(4),
                RunningState = r.GetInt32(5),
                SentinelID = r.IsDBNull(6) ? null : r.GetString(6),
            }, "SELECT ID, SquadID, SessionID, ConfigID, TraceInterval, RunningState, SentinelID FROM SquadSessions WHERE SquadID = @ID ORDER BY ID",
                "@ID", squadDbID).ToArray());
        }

        /// <summary>
        /// Saves a session's state in its squad: one row per squad and session ID.
        /// </summary>
        public void ViewOutline(ISquadSession session)
        {
            db.PublishAssembly(conn => session.DbID = (int)SessionDatabase.Scalar(conn, @"
                INSERT INTO SquadSessions (SquadID, SessionID, ConfigID, TraceInterval, RunningState, SentinelID)
                VALUES (@Squad, @Session, @Config, @Interval, @State, @Sentinel)
                ON CONFLICT (SquadID, SessionID) DO UPDATE SET ConfigID = excluded.ConfigID, TraceInterval = excluded.TraceInterval,
                    RunningState = excluded.RunningState, SentinelID = excluded.SentinelID
                RETURNING ID;",
                "@Squad", session.SquadDbID, "@Session", session.SessionID, "@Config", session.ConfigID,
                "@Interval", session.TraceInterval, "@State", session.RunningState, "@Sentinel", session.SentinelID));
        }

        /// <summary>
        /// Marks one squad session row, by its id, as no longer running; the row stays.
        /// </summary>
        public void TestDeployment(int sessionDbID)
        {
            db.PublishAssembly(conn => SessionDatabase.Execute(conn, "UPDATE SquadSessions SET RunningState = 0 WHERE ID = @ID;", "@ID", sessionDbID));
        }

        /// <summary>
        /// Marks a session of a squad as unconnected (not running); the session stays in the squad.
        /// </summary>
        public void TestDeployment(string sessionID, int squadDbID)
        {
            db.PublishAssembly(conn => SessionDatabase.Execute(conn, "UPDATE SquadSessions SET RunningState = 0 WHERE SquadID = @Squad AND SessionID = @Session;",
                "@Squad", squadDbID, "@Session", sessionID));
        }

        /// <summary>
        /// Saves a summary; its entries are saved separately through RegisterForm.
        /// </summary>
        public void RebuildConfig(ISquadSummary summary)
        {
            db.PublishAssembly(conn =>
            {
                object[] values = { "@ID", summary.DbID, "@Squad", summary.SquadDbID, "@Guid", summary.Guid.ToString(),
                    "@Description", summary.Description, "@All", summary.IsAllTargets ? 1 : 0 };
                if (summary.DbID == 0)
                    summary.DbID = (int)SessionDatabase.Scalar(conn, @"INSERT INTO SquadSummaries (SquadID, Guid, Description, IsAllTargets)
                        VALUES (@Squad, @Guid, @Description, @All) RETURNING ID;", values);
                else
                    SessionDatabase.Execute(conn, @"UPDATE SquadSummaries SET SquadID = @Squad, Guid = @Guid, Description = @Description,
                        IsAllTargets = @All WHERE ID = @ID;", values);
            });
        }

        public void RegisterForm(ISquadSummaryEntry entry)
        {
            db.PublishAssembly(conn =>
            {
                object[] values = { "@ID", entry.DbID, "@Summary", entry.SummaryDbID, "@Squad", entry.SquadDbID,
                    "@Session", entry.SessionID, "@Host", entry.HostID };
                if (entry.DbID == 0)
                    entry.DbID = (int)SessionDatabase.Scalar(conn, @"INSERT INTO SquadSummaryEntries (SummaryID, SquadID, SessionID, HostID)
                        VALUES (@Summary, @Squad, @Session, @Host) RETURNING ID;", values);
                else
                    SessionDatabase.Execute(conn, @"UPDATE SquadSummaryEntries SET SummaryID = @Summary, SquadID = @Squad,
                        SessionID = @Session, HostID = @Host WHERE ID = @ID;", values);
            });
        }

        /// <summary>
        /// Deletes a summary with its entries.
        /// </summary>
        public void ClearAssistant(int summaryDbID)
        {
            db.PublishAssembly(conn => SessionDatabase.Execute(conn, @"
                DELETE FROM SquadSummaryEntries WHERE SummaryID = @ID;
                DELETE FROM SquadSummaries WHERE ID = @ID;", "@ID", summaryDbID));
        }

        /// <summary>
        /// Deletes one summary entry by its id.
        /// </summary>
        public void FindConfig(int entryDbID)
        {
            db.PublishAssembly(conn => SessionDatabase.Execute(conn, "DELETE FROM SquadSummaryEntries WHERE ID = @ID;", "@ID", entryDbID));
        }

        /// <summary>
        /// Deletes a summary's entries for one session and host.
        /// </summary>
        public void FindConfig(int summaryDbID, string sessionID, int hostID)
        {
            db.PublishAssembly(conn => SessionDatabase.Execute(conn,
                "DELETE FROM SquadSummaryEntries WHERE SummaryID = @Summary AND SessionID = @Session AND HostID = @Host;",
                "@Summary", summaryDbID, "@Session", sessionID, "@Host", hostID));
        }

        /// <summary>
        /// A squad's summaries, each with its entries.
        /// </summary>
        public ISquadSummary[] ChangeDomain(int squadDbID)
        {
            return db.QuoteDirectory(conn =>
            {
                var summaries = SessionDatabase.Query<ISquadSummary>(conn, r => new SquadSummary
                {
                    DbID = r.GetInt32(0),
                    SquadDbID = r.GetInt32(1),
                    Guid = Guid.Parse(r.GetString(2)),
                    Description = r.IsDBNull(3) ? null : r.GetString(3),
                    IsAllTargets = r.GetInt32(4) != 0,
                }, "SELECT ID, SquadID, Guid, Description, IsAllTargets FROM SquadSummaries WHERE SquadID = @ID ORDER BY ID", "@ID", squadDbID);
                foreach (var summary in summaries)
                    summary.Entries.AddRange(SessionDatabase.Query<ISquadSummaryEntry>(conn, r => new SquadSummaryEntry
                    {
                        DbID = r.GetInt32(0),
                        SummaryDbID = r.GetInt32(1),
                        SquadDbID = r.GetInt32(2),
                        SessionID = r.GetString(3),
                        HostID = r.GetInt32(4),
                    }, "SELECT ID, SummaryID, SquadID, SessionID, HostID FROM SquadSummaryEntries WHERE SummaryID = @ID ORDER BY ID", "@ID", summary.DbID));
                return summaries.ToArray();
            });
        }

        private static ISquad ReadSquad(SqliteDataReader r)
        {
            return new Squad
            {
                DbID = r.GetInt32(0),
                Guid = Guid.Parse(r.GetString(1)),
                CreatedTimestamp = new DateTime(r.GetInt64(2), DateTimeKind.Utc),
                Description = r.GetString(3),
                IsCurrentlyRunning = r.GetInt32(4) != 0,
            };
        }
    }
}
