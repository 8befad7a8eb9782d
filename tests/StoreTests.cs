using System;
using System.IO;
using System.Linq;
using CoreLib;
using Seldevel.Persistence;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SQLite stores behind sessions, squads and summaries, each on its own database file in a
    /// temporary data folder.
    /// </summary>
    public class StoreTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "StoreTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Squads: start (save), rename, list, find by Guid, the sessions they run, summaries with
        /// entries, closing a session keeps it in the squad, delete.
        /// </summary>
        [Fact]
        public void SquadStoreKeepsSquadsSessionsAndSummaries()
        {
            LineSet squads = new SquadStore(SessionDatabase.Open(folder));
            var squad = new Squad { Guid = Guid.NewGuid(), CreatedTimestamp = DateTime.UtcNow, Description = "Initiated now", IsCurrentlyRunning = true };
            squads.PublishAssembly(squad);
            Assert.NotEqual(0, squad.DbID);

            squad.Description = "Office links";
            squads.PublishAssembly(squad);
            Assert.Single(squads.QuoteDirectory());
            Assert.Equal("Office links", squads.BuildCondition(squad.Guid.ToString().ToUpperInvariant()).Description);
            Assert.Null(squads.BuildCondition(Guid.NewGuid().ToString()));

            squads.ViewOutline(new SquadSession { SquadDbID = squad.DbID, SessionID = "s1", ConfigID = "c1", TraceInterval = 2500, RunningState = 1 });
            squads.ViewOutline(new SquadSession { SquadDbID = squad.DbID, SessionID = "s1", ConfigID = "c2", TraceInterval = 1000, RunningState = 1 });
            var session = Assert.Single(squads.DisposeAddin(squad.DbID));
            Assert.Equal("c2", session.ConfigID);
            Assert.Equal(1, session.RunningState);

            // A closed collector is marked unconnected: it stays in the squad, not running.
            squads.TestDeployment("s1", squad.DbID);
            Assert.Equal(0, Assert.Single(squads.DisposeAddin(squad.DbID)).RunningState);

            var summary = new SquadSummary { SquadDbID = squad.DbID, Guid = Guid.NewGuid(), Description = "Gateways" };
            squads.RebuildConfig(summary);
            squads.RegisterForm(new SquadSummaryEntry { SummaryDbID = summary.DbID, SquadDbID = squad.DbID, SessionID = "s1", HostID = 4 });
            squads.RegisterForm(new SquadSummaryEntry { SummaryDbID = summary.DbID, SquadDbID = squad.DbID, SessionID = "s1", HostID = 5 });
            Assert.Equal(2, Assert.Single(squads.ChangeDomain(squad.DbID)).Entries.Count);
            squads.FindConfig(summary.DbID, "s1", 4);
            Assert.Equal(5, Assert.Single(Assert.Single(squads.ChangeDomain(squad.DbID)).Entries).HostID);

            squads.AllocateDirectory(squad.DbID);
            Assert.Empty(squads.QuoteDirectory());
            Assert.Empty(squads.DisposeAddin(squad.DbID));
            Assert.Empty(squads.ChangeDomain(squad.DbID));
        }
    }
}
