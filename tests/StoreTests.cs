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

        /// <summary>
        /// A session's aggregated points: added ones are written, removed ones go by their IDs.
        /// </summary>
        [Fact]
        public void AggregatedPointsAreAddedAndRemovedByID()
        {
            var aggregates = new SessionStore(folder).AggregateSampleRequests;
            var start = new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc);
            aggregates.DisposeAddin(1, start, TimeSpan.Zero, new[] { new ConnectionType(start) { HostDbID = 1 }, new ConnectionType(start.AddMinutes(1)) { HostDbID = 1 } }, new int[0]);
            Assert.Equal(new long[] { 1, 2 }, StoredIDs());

            aggregates.DisposeAddin(1, start.AddHours(1), TimeSpan.Zero, new ConnectionType[0], new[] { 1 });
            Assert.Equal(new long[] { 2 }, StoredIDs());
        }

        private long[] StoredIDs()
        {
            using (var conn = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(folder, SessionDatabase.FileName)))
            {
                conn.Open();
                var command = conn.CreateCommand();
                command.CommandText = "SELECT ID FROM AggregateSamples ORDER BY ID;";
                var ids = new System.Collections.Generic.List<long>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        ids.Add(reader.GetInt64(0));
                return ids.ToArray();
            }
        }
    }
}

namespace Tests
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Remoting;
    using Seldevel.Controller;
    using Seldevel.Licensing;
    using Seldevel.Model;
    using Seldevel.Settings;

    /// <summary>
    /// Sessions, squads and summaries through IPingServer as the start joins it: the settings and
    /// the licence on the data folder, the SQLite session store in the database folder (or the
    /// do-nothing store when persistence is off), StreamLoader on the in-process server transport
    /// and its proxy on the client transport.
    /// </summary>
    public class StoreEngineTests : EngineTestBase
    {
        public StoreEngineTests() : base("store-engine") { }

        private const string ServerName = "PingServer";
        private StreamLoader engine;

        private IPingServer Start(bool persistence = true)
        {
            var server = new InProcessServerTransport();
            engine = StartEngine(server, out _, out _, persistence);
            var ping = new ReferenceDesigner(ServerName, new InProcessClientTransport(server));
            started.Add(ping);
            return ping;
        }

        private string Trace(IPingServer ping, string target, string sessionID, bool autoStart = false)
        {
            return ping.CreateNewTrace(target, IPAddress.Parse(target), null, null, TimeSpan.FromSeconds(1), sessionID, autoStart);
        }

        [Fact]
        public void SessionInMemoryWhenPersistenceIsOff()
        {
            var ping = Start(persistence: false);
            Assert.False(ping.IsPersistenceInitialized());
            var collectorID = Trace(ping, "127.0.0.1", "mem-1");
            Assert.Equal(collectorID, ping.GetCollectorIDBySessionID("mem-1"));
            Assert.ThrowsAny<Exception>(() => ping.GetAllStoredSessions());
        }

        [Fact]
        public void SessionsAreStoredListedLoadedAndDeleted()
        {
            var ping = Start();
            Assert.True(ping.IsPersistenceInitialized());
            Assert.Equal(Path.Combine(dataFolder, "db"), ping.GetCustomDataFolder());
            Assert.False(ping.HasStoredSessions());

            var updates = new List<ISessionPersistenceUpdateArgs>();
            ping.SessionPersistenceUpdated += args => { lock (updates) updates.Add(args); };

            var collectorID = Trace(ping, "127.0.0.1", "sess-1");
            Trace(ping, "127.0.0.2", "sess-2");
            engine.GetCollectorByID(collectorID).SetPersistenceMode(SessionPersistenceMode.PersistLocally).Wait();
            WaitFor(() => { lock (updates) return updates.Any(u => u.SessionID == "sess-1" && u.UpdateType == SessionPersistenceUpdateType.NewSessionPersisted); }, 10);

            Assert.True(ping.HasStoredSessions());
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, ping.GetAllStoredSessions().Select(s => s.OriginalTarget).OrderBy(t => t));
            Assert.Equal(0, ping.GetSampleCountForSession("sess-1"));
            Assert.Equal(new[] { "ok" }, ping.GetDatabaseIntegrity());

            // The proxy's CloseCollector calls the server without the collector ID, so it closes here.
            engine.CloseCollector(collectorID);
            Assert.Null(ping.GetCollectorIDBySessionID("sess-1"));
            Assert.NotNull(ping.LoadSession("sess-1"));
            Assert.Equal(SessionPersistenceMode.PersistLocally, engine.GetCollectorByID(ping.GetCollectorIDBySessionID("sess-1")).GetPersistenceMode());

            Assert.Null(ping.DeleteSession("sess-1"));
            Assert.Equal(new[] { "127.0.0.2" }, ping.GetAllStoredSessions().Select(s => s.OriginalTarget));
            WaitFor(() => { lock (updates) return updates.Any(u => u.SessionID == "sess-1" && u.UpdateType == SessionPersistenceUpdateType.SessionDeleted); }, 10);

            // A session that was never stored gets the store's own answer.
            Assert.Equal(new SessionHasNotBeenPersistedException().Message, ping.DeleteSession("no-such-session"));
        }

        [Fact]
        public void SquadsAreStartedRenamedOpenedAndDeleted()
        {
            var ping = Start();
            var first = ping.StartNewSquad("Initiated 2026-01-01 10:00:00");
            Assert.True(first.HasDefaultDescription);
            ping.RenameSquad("Office");
            Assert.Equal("Office", ping.GetRunningSquad().Description);
            Trace(ping, "127.0.0.1", "squad-sess");

            var second = ping.StartNewSquad("Branch");
            Assert.Null(ping.GetCollectorIDBySessionID("squad-sess"));
            ping.RenameOtherSquad(first.Guid.ToString(), "Office links");
            Assert.Equal(new[] { "Office links", "Branch" }, ping.GetAllStoredSquads().Select(s => s.Description));

            Assert.Equal(OpenSquadResultStatus.Success, ping.OpenSquad(first.Guid.ToString()).Status);
            Assert.Equal(first.Guid, ping.GetRunningSquad().Guid);
            Assert.NotNull(ping.GetCollectorIDBySessionID("squad-sess"));

            ping.DeleteSquad(second.Guid.ToString());
            Assert.Equal(first.Guid, Assert.Single(ping.GetAllStoredSquads()).Guid);
            ping.CloseDownSquad();
            Assert.Null(ping.GetRunningSquad());
        }

        [Fact]
        public async Task SummariesAreCreatedFilledFoundAndDeleted()
        {
            var ping = Start();
            var c1 = Trace(ping, "127.0.0.1", "sum-1");
            var c2 = Trace(ping, "127.0.0.2", "sum-2");
            var summary = ping.CreateNewSummary("Gateways");
            var auto = ping.CreateNewSummaryAutoNamed();
            Assert.NotEqual(summary.UniqueID, auto.UniqueID);
            Assert.Equal(3, ping.GetAllSummaryDetails().Count);

            // The collector's proxy names its remote members by hidden strings, so host ids are read
            // on the server side.
            int h1 = engine.GetCollectorByID(c1).TargetHost.HostID;
            int h2 = engine.GetCollectorByID(c2).TargetHost.HostID;
            ping.AddHostToSummary(summary.UniqueID, c1, h1);
            ping.AddHostToSummary(summary.UniqueID, c2, h2);

            var found = ping.FindSummaryByUniqueID(summary.UniqueID);
            WaitFor(() => found.Hosts.Count == 2, 10);
            Assert.Equal(new[] { c1, c2 }.OrderBy(c => c), found.Hosts.Select(h => h.CollectorID).OrderBy(c => c));
            found.RemoveHost(c1, h1);
            Assert.Equal(c2, Assert.Single(found.Hosts).CollectorID);
            found.Name = "Core links";
            Assert.Equal("Core links", ping.FindSummaryByUniqueID(summary.UniqueID).Name);
            await found.SetConfigIDAsync("config-1");
            Assert.Equal("config-1", found.ConfigurationID);

            ping.DeleteSummary(summary.UniqueID);
            Assert.Null(ping.FindSummaryByUniqueID(summary.UniqueID));
            ping.DeleteAllSummaries();
            Assert.Single(ping.GetAllSummaryDetails());
        }

        /// <summary>
        /// Ad-hoc clean-up: each call counts one more load cycle for every ad-hoc session; those
        /// that reach the threshold are closed and deleted, persisted ones stay.
        /// </summary>
        [Fact]
        public void AdHocSessionsGoAtTheCleanUpThreshold()
        {
            var ping = Start();
            var adHoc = Trace(ping, "127.0.0.1", "adhoc-1");
            var kept = Trace(ping, "127.0.0.2", "kept-1");
            engine.GetCollectorByID(adHoc).SetPersistenceMode(SessionPersistenceMode.AdHoc).Wait();
            engine.GetCollectorByID(kept).SetPersistenceMode(SessionPersistenceMode.PersistLocally).Wait();

            ping.IncrementAdHocLoadCycles(2);
            Assert.Equal(2, ping.GetAllStoredSessions().Length);
            ping.IncrementAdHocLoadCycles(2);
            Assert.Equal(new[] { "127.0.0.2" }, ping.GetAllStoredSessions().Select(s => s.OriginalTarget));
            Assert.Null(ping.GetCollectorIDBySessionID("adhoc-1"));
            Assert.Equal(kept, ping.GetCollectorIDBySessionID("kept-1"));
        }

        /// <summary>
        /// The all-targets summary takes the target host of every trace that starts, and drops it
        /// when the trace closes.
        /// </summary>
        [Fact]
        public void AllTargetsSummaryFollowsNewTraces()
        {
            var ping = Start();
            var all = ping.GetAllTargetsSummary();
            Assert.True(all.IsAllTargets);
            Assert.Empty(all.Hosts);

            var collectorID = Trace(ping, "127.0.0.1", "all-1", autoStart: true);
            WaitFor(() => all.Hosts.Any(h => h.CollectorID == collectorID), 10);
            // The proxy's CloseCollector calls the server without the collector ID, so it closes here.
            engine.CloseCollector(collectorID);
            WaitFor(() => all.Hosts.All(h => h.CollectorID != collectorID), 10);
        }
    }
}
