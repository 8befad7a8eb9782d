using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The support report upload: ConfigScope posts to ConfigScope.ReportUrl, here a listener on
    /// 127.0.0.1, with the about info as platform and report type.
    /// </summary>
    public class ReportUploadTests
    {
        [Fact]
        public async Task ReportGoesToTheLoopbackListener()
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                ConfigScope.ReportUrl = $"http://127.0.0.1:{port}/enqueue";
                var about = new ReferenceFactory("linux-x64", "4.2.1", new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc));

                var upload = ConfigScope.QuoteDirectory(about, "smoke", "7", "9", "token", "probe-1", new[] { "b1" },
                    new[] { new ConfigScope.ReferenceEditor(Encoding.UTF8.GetBytes("png"), "shot", "shot.png") }, CancellationToken.None);

                var context = await listener.GetContextAsync();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                Assert.Equal("POST", context.Request.HttpMethod);
                Assert.Equal("/enqueue", context.Request.Url.AbsolutePath);
                Assert.Equal("linux-x64 4.2.1", context.Request.UserAgent);
                Assert.Contains("linux-x64", body);
                Assert.Contains("shot.png", body);
                var reply = Encoding.UTF8.GetBytes("queued");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();

                Assert.Equal("queued", await upload);
                Assert.Equal("4.2.1 (2026-12-01 08:00:00Z)", about.PublishAssembly);
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}

namespace Tests
{
    using System.Collections.Generic;
    using MagHubClient;
    using Newtonsoft.Json;
    using Remoting;
    using Seldevel.Controller;
    using Seldevel.ExceptionManagement;
    using Seldevel.Licensing;
    using Seldevel.Settings;

    /// <summary>
    /// Diagnostics and the hub link through IPingServer as the start joins them: the settings and
    /// the licence on the data folder, StreamLoader on the do-nothing store and the in-process
    /// server transport, the boundary-exception service beside it, the proxy on the client
    /// transport.
    /// </summary>
    public class DiagnosticsTests : EngineTestBase
    {
        public DiagnosticsTests() : base("diagnostics") { }

        private const string ServerName = "PingServer";
        private const string OverlordUrl = "https://127.0.0.1:8443/overlord/controller-1";
        private const string UnderlingUrl = "https://127.0.0.1:8443/underling/sentinel-1";
        private InProcessServerTransport server;
        private TreeNodeAttribute licence;
        private SettingStorage storage;
        private StreamLoader engine;

        private IPingServer Start()
        {
            Directory.CreateDirectory(dataFolder);
            licence = new TreeNodeAttribute(new ActivationStore(dataFolder));
            started.Add(licence);
            storage = new SettingStorage(dataFolder, ReadResource);
            storage.EnsureDefaultSettingsCreated(licence.GetCurrent().EffectiveMode);
            var store = new MenuCollection();
            started.Add(store);
            server = new InProcessServerTransport();
            engine = new StreamLoader(server, ServerName, store, storage, false)
            {
                EffectiveMode = () => licence.GetCurrent().EffectiveMode,
                GetCurrentLicense = () => (DriveSerializer)licence.GetCurrent()
            };
            started.Add(engine);
            var ping = new ReferenceDesigner(ServerName, new InProcessClientTransport(server));
            started.Add(ping);
            return ping;
        }

        private static Exception Thrown(string message)
        {
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Null while QueueLoader holds the log open for writing.
        /// </summary>
        private static ExceptionLogState ReadLog(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<ExceptionLogState>(File.ReadAllText(path));
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// The support bundle: made by the engine, filled by the system-state callback, written by
        /// QueueLoader as a JSON log holding the exception, the system state and the licence mode.
        /// </summary>
        [Fact]
        public void SupportBundleIsWrittenWithExceptionSystemStateAndLicenceMode()
        {
            var ping = Start();
            engine.SetExceptionBundleSystemStates = ControlConverter.SystemStates(engine, licence);

            var bundle = ping.CreateSupportTicketExceptionBundle();

            var log = Path.Combine(dataFolder, "exceptions.json");
            using (var queue = new QueueLoader(log, path => { }))
                queue.AllocateDirectory(bundle);
            ExceptionLogState state = null;
            WaitFor(() => (state = ReadLog(log)) != null, 10);
            var saved = Assert.Single(state.Bundles);
            Assert.Equal(typeof(EmptySupportException).FullName, saved.ExceptionType);
            Assert.Contains("Collectors: 0 total / 0 running", saved.SystemState);
            Assert.Contains(saved.SystemState, line => line.StartsWith("OS: "));
            Assert.NotEmpty(saved.SystemRunnningProcesses);
            Assert.Contains($"EffectiveMode={licence.GetCurrent().EffectiveMode}", saved.LicenseInfo);

            File.WriteAllBytes(Path.Combine(dataFolder, "bundle.zip"), bundle.ToZip());
            Assert.True(new FileInfo(Path.Combine(dataFolder, "bundle.zip")).Length > 0);
        }

        /// <summary>
        /// An exception the engine catches reaches the StrandedServerException handler through the
        /// boundary-exception service, marked as a boundary exception. Aspect, the client proxy,
        /// subscribes under a hidden-string event name, so the handler here sits on the server side.
        /// </summary>
        [Fact]
        public void ServerExceptionReachesTheStrandedExceptionHandler()
        {
            var ping = Start();
            var boundary = new RegistryEventArgs(server);
            started.Add(boundary);
            engine.ChangeAssembly += ex => boundary.QuoteDirectory(new ExceptionBundle(ex));
            ExceptionBundle stranded = null;
            boundary.StrandedServerException += b => stranded = b;

            ping.ThrowTextException();

            Assert.NotNull(stranded);
            Assert.True(stranded.WasServiceBoundaryException);
            Assert.Equal(typeof(Exception).FullName, stranded.ExceptionType);
            Assert.StartsWith("This is a test thrown from within the StreamLoader.cs", stranded.ShortDisplayMessage);
        }

        /// <summary>
        /// Linking to a hub URL and testing it give the engine's answer for an unreachable hub; the
        /// hub state reads not connected and the hub calls give their no-hub answers.
        /// </summary>
        [Fact]
        public async Task HubLinkGivesTheAnswerForAnUnreachableHub()
        {
            var ping = Start();
            var configured = new List<bool>();
            ping.MagHubProtocolConfigured += args => { lock (configured) configured.Add(args.SelfConfiguredMagneto); };

            Assert.Equal(HubClient.NotConnectedMessage, await ping.TestMagnetoConfiguration(OverlordUrl));
            ping.UseMagHubConfigUrl(OverlordUrl, false);

            var info = await ping.GetMagnetoConnectionInfo();
            Assert.Equal(MagHubClientConnectionState.Disconnected, info.ConnectionState);
            Assert.Equal(HubClient.NotConnectedMessage, info.LastConnectionErrorMessage);
            Assert.True(await ping.IsMagnetoEnabledAsync());
            Assert.Empty(await ping.GetSentinels());
            Assert.Null(await ping.CreateSentinel("branch office"));
            Assert.Null(await ping.GetSentinelInfo(1));
            Assert.False(await ping.StartLndOnSentinel(1, Guid.NewGuid().ToString(), true, true, true, true));
            Assert.False(await ping.StopLndOnSentinel(1, Guid.NewGuid().ToString()));
            Assert.Null(await ping.GetSentinelConfigLink("sentinel-1"));
            Assert.Equal(HubClient.NotConnectedMessage, await ping.SendSentinelMagicLink("sentinel-1", "ops@localhost"));
            Assert.Equal(HubClient.NotConnectedMessage, await ping.SendSentinelAutoConfigLink("ops@localhost"));
            Assert.Empty(await ping.GetUnloadedMagnetoSessions());
            await Assert.ThrowsAnyAsync<Exception>(() => ping.DeleteSentinel("sentinel-1"));
            // The licence in force has no cloud connect, so nothing is asked of the hub.
            Assert.False(licence.GetCurrent().CloudConnectEnabled);
            Assert.Null(await ping.EnableMagnetoFromLicense("controller-1"));

            ping.DisableController();
            Assert.False(await ping.IsMagnetoEnabledAsync());

            Assert.Equal(HubClient.NotConnectedMessage, await ping.TestSentinelConfiguration(UnderlingUrl));
            ping.UseMagHubConfigUrl(UnderlingUrl, false);
            var sentinel = await ping.GetSentinelConnectionInfo();
            Assert.Equal(MagHubClientConnectionState.Disconnected, sentinel.ConnectionState);
            Assert.Equal(HubClient.NotConnectedMessage, sentinel.LastConnectionErrorMessage);
            Assert.False(await ping.IsSentinelEnabled());
            await ping.DisableLocalAgent();
            Assert.Null((await ping.GetSentinelConnectionInfo()).LastConnectionErrorMessage);

            WaitFor(() => { lock (configured) return configured.Count == 2; }, 10);
            Assert.Equal(new[] { false, false }, configured);
        }

        /// <summary>
        /// The bundle's hash covers the chain of nested exceptions, not the messages; the log keeps
        /// the newest bundle per hash and every occurrence time, and the cloud-id filter gives only
        /// bundles above the id. Each exception's part of the hash is a hidden format string, so
        /// here the other bundle differs by its chain.
        /// </summary>
        [Fact]
        public void BundleHashAndDedupeInTheLog()
        {
            var first = new ExceptionBundle(Thrown("first"));
            var again = new ExceptionBundle(Thrown("second"));
            var other = new ExceptionBundle(new ArgumentException("never thrown", Thrown("inner")));
            Assert.Equal(first.StackTraceHash, again.StackTraceHash);
            Assert.NotEqual(first.StackTraceHash, other.StackTraceHash);

            Directory.CreateDirectory(dataFolder);
            var log = Path.Combine(dataFolder, "exceptions.json");
            string initialized = null;
            using (var queue = new QueueLoader(log, path => initialized = path))
            {
                queue.AllocateDirectory(first);
                queue.AllocateDirectory(again);
                other.CloudID = 6;
                queue.QuoteDirectory(other);
                WaitFor(() => ReadLog(log)?.Bundles.Count == 2, 10);

                var state = ReadLog(log);
                Assert.Equal(2, state.Bundles.Count);
                Assert.Equal(again.Id, state.Bundles.Single(b => b.StackTraceHash == first.StackTraceHash).Id);
                Assert.Equal(2, state.Occurrences.Single(o => o.ExceptionHash == first.StackTraceHash).OccurrenceTimestamps.Count);
                Assert.Equal(new[] { other.Id }, queue.ChangeDomain(5).Select(b => b.Id));
                Assert.Empty(queue.ChangeDomain(6));
            }
            Assert.Equal(log, initialized);
        }

        /// <summary>
        /// The hub URL's parse: the mode in the URL's first path segment decides which link the
        /// settings store; text that does not parse is refused and reaches ChangeAssembly; an
        /// unchanged URL keeps its client unless the update is forced.
        /// </summary>
        [Fact]
        public void HubUrlParse()
        {
            var ping = Start();
            var errors = new List<Exception>();
            engine.ChangeAssembly += ex => errors.Add(ex);

            ping.UseMagHubConfigUrl("not a hub url", false);
            Assert.IsType<ArgumentException>(Assert.Single(errors));
            Assert.Null(engine.RegisterForm.MagnetoClient);

            ping.UseMagHubConfigUrl(OverlordUrl, false);
            var cloud = storage.GetServerSettings().CloudServerSettings;
            Assert.True(cloud.IsMagnetoClient);
            Assert.Equal(OverlordUrl, cloud.MagnetoConfigProtocolUrl);
            Assert.False(cloud.IsSentinelClient);

            var client = engine.RegisterForm.MagnetoClient;
            Assert.Equal(OverlordUrl, client.ConfigUrl);
            engine.RegisterForm.UpdateMagHubClients();
            Assert.Same(client, engine.RegisterForm.MagnetoClient);
            engine.RegisterForm.UpdateMagHubClients(true);
            Assert.NotSame(client, engine.RegisterForm.MagnetoClient);

            Assert.Equal("Unsupported url mode Overlord", ping.TestSentinelConfiguration(OverlordUrl).Result);
            Assert.Equal("Supplied url 'ftp:/x' is not correct config url", ping.TestMagnetoConfiguration("ftp:/x").Result);
        }
    }
}
