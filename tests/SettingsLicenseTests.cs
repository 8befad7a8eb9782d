using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CoreLib;
using MetaUI;
using Remoting;
using Seldevel.Licensing;
using Seldevel.Settings;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Settings and the licence, through SettingStorage and the licence service (TreeNodeAttribute,
    /// reached by its proxy FunctionInfo) as the start joins them: the storage on the data folder,
    /// the licence service on the activation store in the same folder, the storage's defaults in
    /// the licence's effective mode.
    /// </summary>
    public class SettingsLicenseTests : IDisposable
    {
        readonly string dataFolder = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N"));

        public SettingsLicenseTests()
        {
            Directory.CreateDirectory(dataFolder);
        }

        public void Dispose()
        {
            Directory.Delete(dataFolder, true);
        }

        /// <summary>
        /// The resource reader the start hands the storage; no resource files ship, so a required
        /// one is missing.
        /// </summary>
        static string ReadResource(string name, bool required)
        {
            if (required)
            {
                throw new FileNotFoundException(name);
            }
            return null;
        }

        SettingStorage StartStorage(TreeNodeAttribute licence)
        {
            var storage = new SettingStorage(dataFolder, ReadResource);
            storage.EnsureDefaultSettingsCreated(licence.GetCurrent().EffectiveMode);
            return storage;
        }

        /// <summary>
        /// What StreamLoader.SaveMetaSettings does with the tree a client sends.
        /// </summary>
        static void SaveMetaSettings(SettingStorage storage, MetaSettings settings)
        {
            var serverSettings = new ServerSettings();
            settings.Save(serverSettings);
            storage.SaveServerSettings(serverSettings);
        }

        static MetaSettings ServerMeta(SettingStorage storage)
        {
            var meta = MetaSettings.Deserialize(storage.GetServerMetaStuff(null).Settings);
            meta.Init();
            return meta;
        }

        [Fact]
        public void SettingsMetaUiAndConfigurationsAreListed()
        {
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder)))
            {
                var storage = StartStorage(licence);

                var configurations = storage.GetServerConfigurations();
                Assert.Single(configurations);
                var meta = ServerMeta(storage);
                var listed = meta.GetSetting("Configurations");
                Assert.Equal(MetaSettingType.List, listed.Type);
                Assert.Equal(((ServerConfiguration)configurations[0]).ID, listed.Children[0]["ID"].ValueStr);
                Assert.Equal("Default", listed.Children[0]["Name"].ValueStr);
                Assert.Same(listed, listed.Children[0].Parent);
            }
        }

        [Fact]
        public void ChangedSettingIsSavedAndReadBackAfterRestart()
        {
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder)))
            {
                var storage = StartStorage(licence);
                var meta = ServerMeta(storage);
                meta.GetSetting("Configurations.0.Shared.LatencyLevelWarn").SetValue(150);
                SaveMetaSettings(storage, meta);
            }

            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder)))
            {
                var storage = StartStorage(licence);
                Assert.Equal(150, storage.GetServerConfiguration().Shared.LatencyLevelWarn);
                Assert.Equal(150, ServerMeta(storage).GetSetting("Configurations.0.Shared.LatencyLevelWarn").GetValue<int>());
            }
        }

        [Fact]
        public void LicenceShowsItsModeAndDebugInfo()
        {
            using (var server = new InProcessServerTransport())
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder), server))
            {
                var proxy = new FunctionInfo(SymbolList.QuoteDirectory(43704), new InProcessClientTransport(server));

                var current = proxy.GetCurrent();
                Assert.Equal(LicenseStatusMode.Free, current.EffectiveMode);
                Assert.True(current.IsFreeMode());
                Assert.False(current.IsProMode());
                Assert.Equal(EntitlementSource.None, current.Source);
                Assert.Contains("EffectiveMode=Free", proxy.GetDebugInfo(true, true));
            }
        }

        [Fact]
        public async Task MalformedKeyIsRefusedWithTheParsersReason()
        {
            using (var server = new InProcessServerTransport())
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder), server))
            {
                var proxy = new FunctionInfo(SymbolList.QuoteDirectory(43704), new InProcessClientTransport(server));

                Assert.False(proxy.CanApplyLicenseKey("not-a-key", out LicenseDetails parsed, out string error));
                var refused = (RemoteLicense)await proxy.ValidateLicenseKey("not-a-key", "user", "user@example.invalid", null);
                Assert.Equal(InvalidReason.InvalidKeyString, refused.InvalidReason);
                Assert.Equal(error, refused.MessageForUser);
                Assert.Equal(EntitlementSource.None, refused.Source);
                Assert.Equal(LicenseStatusMode.Free, proxy.GetCurrent().EffectiveMode);
            }
        }

        // Rules

        [Fact]
        public void ChangingTheEffectiveModeCannotPassTheEntitlement()
        {
            using (var server = new InProcessServerTransport())
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder), server))
            {
                var proxy = new FunctionInfo(SymbolList.QuoteDirectory(43704), new InProcessClientTransport(server));

                var changed = (RemoteLicense)proxy.ChangeEffectiveMode(LicenseStatusMode.Professional);

                Assert.Equal(LicenseStatusMode.Professional, changed.AttemptedMode);
                Assert.Equal(LicenseStatusMode.Free, changed.EffectiveMode);
                Assert.False(changed.IsOK);
            }

            // The chosen mode is kept for the next start, which still gives Free.
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder)))
            {
                var rebuilt = (DriveSerializer)licence.ValidateLicense();
                Assert.Equal(LicenseStatusMode.Professional, rebuilt.AttemptedMode);
                Assert.Equal(LicenseStatusMode.Free, rebuilt.EffectiveMode);
            }
        }

        [Fact]
        public void FreeModeKeepsOnlyTheFirstConfigurationsSharedPart()
        {
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder)))
            {
                var storage = StartStorage(licence);
                var meta = ServerMeta(storage);
                meta.GetSetting("Configurations.0.Shared.LatencyLevelCritical").SetValue(400);
                meta.GetSetting("Configurations.0.Engine.MaxHops").SetValue(12);
                meta.GetSetting("Configurations").AddChild(new MetaSettings(storage.CreateServerConfiguration()).Root);
                SaveMetaSettings(storage, meta);
            }

            var stored = new SettingStorage(dataFolder, ReadResource);
            var configuration = stored.GetServerSettings().Configurations.Single();
            Assert.Equal(400, configuration.Shared.LatencyLevelCritical);
            Assert.Equal((byte)35, configuration.Engine.MaxHops);
        }

        [Fact]
        public async Task MalformedKeyIsRefusedLocallyAndNeverSentToTheServer()
        {
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder)))
            {
                var server = new CountingStack();
                licence.FindConfig(server);

                var result = (DriveSerializer)await licence.ValidateLicenseKey("  abc-def  ", null, null, null);

                Assert.Equal(InvalidReason.InvalidKeyString, result.InvalidReason);
                Assert.Equal("ABC-DEF", result.LicenseKeyCode);
                Assert.Equal(EntitlementSource.None, result.Source);
                Assert.Equal(0, server.Calls);
                Assert.False(licence.DisposeAddin);
            }
        }

        [Fact]
        public async Task RefusedServerRequestsBackOff()
        {
            using (var standIn = new RefusingServer())
            using (var licence = new TreeNodeAttribute(new ActivationStore(dataFolder)))
            {
                AssistantSite.ServerAddress = standIn.Address;
                licence.MinRequestInterval = TimeSpan.Zero;
                var now = DateTime.UtcNow;
                Assert.InRange(licence.BuildSelection(now) - now, TimeSpan.FromMinutes(4.9), TimeSpan.FromMinutes(5.1));

                await Assert.ThrowsAsync<ProjectEditor>(() => licence.ClearDevice("KEY", "user", "user@example.invalid", false));
                Assert.True(licence.DisposeAddin);
                now = DateTime.UtcNow;
                Assert.InRange(licence.BuildSelection(now) - now, TimeSpan.FromMinutes(14.9), TimeSpan.FromMinutes(15.1));

                await Assert.ThrowsAsync<ProjectEditor>(() => licence.ClearDevice("KEY", "user", "user@example.invalid", false));
                now = DateTime.UtcNow;
                Assert.InRange(licence.BuildSelection(now) - now, TimeSpan.FromMinutes(24.9), TimeSpan.FromMinutes(25.1));
                Assert.Equal(2, standIn.Requests);
                // A later time than the back-off is kept as asked.
                Assert.Equal(now.AddDays(1), licence.BuildSelection(now.AddDays(1)));
            }
        }

        /// <summary>
        /// Counts calls; a key refused locally must never reach it.
        /// </summary>
        class CountingStack : AssistantStack
        {
            public int Calls;

            public Task<string> QuoteDirectory(System.Collections.Generic.Dictionary<string, string> currentFilter)
            {
                Calls++;
                throw new InvalidOperationException();
            }

            public Task<string> AllocateDirectory(string currentFilter, bool logMap)
            {
                Calls++;
                throw new InvalidOperationException();
            }

            public Task PublishAssembly(string currentFilter)
            {
                Calls++;
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The licence server stand-in on 127.0.0.1: answers every request with 403.
        /// </summary>
        class RefusingServer : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public int Requests;

            public RefusingServer()
            {
                listener.Start();
                Address = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
                Task.Run(Serve);
            }

            public Uri Address { get; }

            async Task Serve()
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (SocketException)
                    {
                        return;
                    }
                    using (client)
                    {
                        var stream = client.GetStream();
                        var buffer = new byte[8192];
                        var request = new StringBuilder();
                        int end;
                        while ((end = request.ToString().IndexOf("\r\n\r\n", StringComparison.Ordinal)) < 0 || !BodyRead(request.ToString(), end))
                        {
                            int read = await stream.ReadAsync(buffer, 0, buffer.Length);
                            if (read == 0)
                            {
                                break;
                            }
                            request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                        }
                        Requests++;
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        await stream.WriteAsync(answer, 0, answer.Length);
                    }
                }
            }

            static bool BodyRead(string request, int headerEnd)
            {
                var length = request.Substring(0, headerEnd).Split("\r\n")
                    .Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    .Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                return request.Length - headerEnd - 4 >= length;
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }
    }
}
