using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CoreLib;
using MagHubClient;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace Seldevel.Controller
{
    /// <summary>
    /// The engine's owner of the hub link: keeps one Magneto client (Overlord URL) and one Sentinel
    /// client (Underling URL) as the server settings name them, and answers StreamLoader's hub calls
    /// through them. A call the hub cannot take gives the answer for "no hub reachable": false, null,
    /// an empty list or the client's reason.
    /// </summary>
    public class MagHubService
    {
        private readonly StreamLoader loader;

        public MagHubService(StreamLoader loader)
        {
            this.loader = loader;
        }

        public SentinelClient SentinelClient { get; private set; }

        public MagnetoClient MagnetoClient { get; private set; }

        /// <summary>
        /// Re-reads the cloud settings: a client whose URL is unchanged stays unless force is set; a
        /// new or changed URL gets a new client that starts connecting; a cleared flag, a URL that
        /// does not parse or an expired beta leaves no client.
        /// </summary>
        public void UpdateMagHubClients(bool force = false)
        {
            var cs = loader.SettingStorage.GetServerSettings().CloudServerSettings;
            MagnetoClient = Link(MagnetoClient, cs.IsMagnetoClient, cs.MagnetoConfigProtocolUrl, force, url => new MagnetoClient(url));
            SentinelClient = Link(SentinelClient, cs.IsSentinelClient, cs.SentinelConfigProtocolUrl, force, url => new SentinelClient(url));
        }

        private static T Link<T>(T client, bool enabled, string url, bool force, Func<string, T> create) where T : HubClient
        {
            if (!enabled || SettingStorage.BetaExpired || !MagHubConfigUrl.TryParse(url, out var parsed))
                return null;
            if (!force && client != null && MagHubConfigUrl.TryParse(client.ConfigUrl, out var current) && current == parsed)
                return client;
            var linked = create(url);
            linked.ConnectAsync().ContinueWith(t => Debug.WriteLine($"MagHubService: {url} connected = {t.Status == TaskStatus.RanToCompletion && t.Result}, {linked.LastConnectionErrorMessage}"));
            return linked;
        }

        /// <summary>
        /// A collector that runs here for a Magneto sends each host it creates to the hub through the
        /// Sentinel client.
        /// </summary>
        public void SetupCollectorAsMagneto(ComponentConverter collector)
        {
            collector.DisconnectImage += (c, host) => SentinelClient?.PostOutboundMessage(MenuItemEventArgs.QuoteDirectory(host));
        }

        /// <summary>
        /// A collector that mirrors a trace on a remote Sentinel sends nothing; its data would come
        /// from the hub.
        /// </summary>
        public void SetupCollectorAsSentinel(ComponentConverter collector)
        {
        }

        /// <summary>
        /// Enabled when the settings name this server a Magneto client and a client exists for the
        /// stored URL.
        /// </summary>
        public Task<bool> IsMagnetoEnabledAsync()
        {
            return Task.FromResult(loader.SettingStorage.GetServerSettings().CloudServerSettings.IsMagnetoClient && MagnetoClient != null);
        }

        /// <summary>
        /// Enabled when the settings name this server a Sentinel client and its client is connected.
        /// </summary>
        public Task<bool> IsSentinelEnabled()
        {
            return Task.FromResult(loader.SettingStorage.GetServerSettings().CloudServerSettings.IsSentinelClient
                && SentinelClient?.ConnectionState == MagHubClientConnectionState.Connected);
        }

        public async Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf)
        {
            var request = new LndRequestMessage
            {
                MagnetoUniqueID = MagnetoClient?.MagnetoUniqueID,
                RequestGuid = requestGuid,
                UseProtocolArp = useArp,
                UseProtocolSsdp = useSsdp,
                UseProtocolSubnetPing = useSubnetping,
                UseProtocolZeroconf = useZeroconf
            };
            return (await AskHubAsync<LndRequestAcceptedMessage>(MagnetoClient, request)).Reply != null;
        }

        public Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid)
        {
            return Task.FromResult(MagnetoClient?.PostOutboundMessage(new LndStopMessage()) ?? false);
        }

        public async Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            var sentinels = (await AskHubAsync<SentinelInfo[]>(MagnetoClient, MagnetoClient?.MagnetoUniqueID)).Reply ?? new SentinelInfo[0];
            return sentinels.Select(ClientSentinelInfo.FromSentinelInfo).ToList();
        }

        public async Task<ClientSentinelInfo> CreateSentinel(string sentinelName)
        {
            var info = (await AskHubAsync<SentinelInfo>(MagnetoClient, sentinelName)).Reply;
            return info == null ? null : ClientSentinelInfo.FromSentinelInfo(info);
        }

        public async Task DeleteSentinel(string sentinelUniqueID)
        {
            var error = (await AskHubAsync<object>(MagnetoClient, sentinelUniqueID)).Error;
            if (error != null)
                throw new InvalidOperationException(error);
        }

        public async Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID)
        {
            var (all, associated, info) = (await AskHubAsync<(int, int, SentinelInfo)>(MagnetoClient, hubSentinelID)).Reply;
            if (info == null)
                return null;
            return new SentinelInfoWithSessionCounts { AllSessions = all, AssociatedSessions = associated, Info = ClientSentinelInfo.FromSentinelInfo(info) };
        }

        /// <summary>
        /// Only a licence with cloud connect asks the hub for a Magneto config URL; the URL it gives is
        /// used as a self-configured link. Null when the licence or the hub refuses.
        /// </summary>
        public async Task<string> EnableMagnetoFromLicense(string magnetoName)
        {
            var license = loader.GetCurrentLicense?.Invoke();
            if (license == null || !license.CloudConnectEnabled)
                return null;
            var url = (await AskHubAsync<string>(MagnetoClient, magnetoName)).Reply;
            if (!string.IsNullOrEmpty(url))
                loader.UseMagHubConfigUrl(url, true);
            return url;
        }

        public void DisableController()
        {
            loader.SettingStorage.ClearControllerSettings();
            UpdateMagHubClients();
        }

        public Task DisableLocalAgent()
        {
            loader.SettingStorage.ClearAgentSettings();
            UpdateMagHubClients();
            return Task.CompletedTask;
        }

        public async Task<string> GetSentinelConfigLink(string sentinelUniqueId)
        {
            return (await AskHubAsync<string>(MagnetoClient, sentinelUniqueId)).Reply;
        }

        /// <summary>
        /// Null on success, else the reason.
        /// </summary>
        public async Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail)
        {
            return (await AskHubAsync<object>(MagnetoClient, new[] { sentinelUniqueID, destinationEmail })).Error;
        }

        public Task<string> TestMagnetoConfiguration(string configUrl)
        {
            return TestConfigurationAsync(configUrl, MagHubConfigMode.Overlord, url => new MagnetoClient(url));
        }

        public Task<string> TestSentinelConfiguration(string configUrl)
        {
            return TestConfigurationAsync(configUrl, MagHubConfigMode.Underling, url => new SentinelClient(url));
        }

        /// <summary>
        /// "" when a client for the URL connects, else the English reason: the URL does not parse,
        /// names the other mode, or the client's last connection error.
        /// </summary>
        private static async Task<string> TestConfigurationAsync(string configUrl, MagHubConfigMode mode, Func<string, HubClient> create)
        {
            if (!MagHubConfigUrl.TryParse(configUrl, out var parsed))
                return $"Supplied url '{configUrl}' is not correct config url";
            if (parsed.Mode != mode)
                return $"Unsupported url mode {parsed.Mode}";
            var client = create(configUrl);
            return await client.ConnectAsync().ConfigureAwait(false) ? string.Empty : client.LastConnectionErrorMessage;
        }

        public async Task<string> GetAutoSentinelConfigLink()
        {
            return (await AskHubAsync<string>(MagnetoClient, MagnetoClient?.MagnetoUniqueID)).Reply;
        }

        /// <summary>
        /// Null on success, else the reason.
        /// </summary>
        public async Task<string> SendSentinelAutoConfigLink(string destinationEmail)
        {
            return (await AskHubAsync<object>(MagnetoClient, destinationEmail)).Error;
        }

        /// <summary>
        /// The sessions the hub allocated to this controller that are not loaded; none without a hub.
        /// </summary>
        public async Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions()
        {
            return (await AskHubAsync<ISessionSnapshot[]>(MagnetoClient, MagnetoClient?.MagnetoUniqueID)).Reply ?? new ISessionSnapshot[0];
        }

        /// <summary>
        /// Sends a request through the client and gives the reply, or the reason no reply came (no
        /// client: the stand-in's not-connected reason). The hub's request messages are not rebuilt,
        /// so the request is the call's argument.
        /// </summary>
        private static async Task<(T Reply, string Error)> AskHubAsync<T>(HubClient client, object request)
        {
            if (client == null)
                return (default(T), HubClient.NotConnectedMessage);
            try
            {
                return (await client.SendRequestAsync<T>(request).ConfigureAwait(false), null);
            }
            catch (Exception ex)
            {
                return (default(T), ex.Message);
            }
        }
    }
}
