using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CoreLib;
using Remoting;
using Seldevel.Settings;
using Xunit;

// The tests share this machine's ICMP and loopback, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// What the engine tests share: a fresh data folder, the services they start (disposed in
    /// reverse order), the start's resource reader with no resources, and a bounded wait.
    /// </summary>
    public abstract class EngineTestBase : IDisposable
    {
        protected readonly string dataFolder;
        protected readonly List<IDisposable> started = new List<IDisposable>();

        protected EngineTestBase(string name)
        {
            dataFolder = Path.Combine(Path.GetTempPath(), name + "-tests-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            for (int i = started.Count - 1; i >= 0; i--)
                started[i].Dispose();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            if (Directory.Exists(dataFolder))
                Directory.Delete(dataFolder, true);
        }

        protected static string ReadResource(string name, bool required)
        {
            if (required)
                throw new FileNotFoundException(name);
            return null;
        }

        /// <summary>
        /// The licence and settings on the data folder, the SQLite session store in its database
        /// folder (or the do-nothing store), and StreamLoader on the server transport.
        /// </summary>
        protected StreamLoader StartEngine(IServerTransport server, out TreeNodeAttribute licence, out SettingStorage storage, bool persistence = true)
        {
            Directory.CreateDirectory(dataFolder);
            TreeNodeAttribute current = licence = new TreeNodeAttribute(new ActivationStore(dataFolder));
            started.Add(licence);
            storage = new SettingStorage(dataFolder, ReadResource);
            storage.EnsureDefaultSettingsCreated(licence.GetCurrent().EffectiveMode);
            var settings = storage.GetServerSettings();
            settings.DatabaseFolder = Path.Combine(dataFolder, "db");
            storage.SaveServerSettings(settings);
            ServerType store = persistence ? new SessionStore(settings.DatabaseFolder) : new MenuCollection();
            started.Add(store);
            var engine = new StreamLoader(server, "PingServer", store, storage, false) { EffectiveMode = () => current.GetCurrent().EffectiveMode };
            started.Add(engine);
            return engine;
        }

        protected static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
