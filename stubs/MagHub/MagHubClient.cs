// Stands in for the MagHubClient library of the cloud hub (not served by any registry, and the hub is
// not rebuilt): clients whose connection always answers that no hub is reachable.
using System;
using System.Threading.Tasks;

namespace MagHubClient
{
    public enum MagHubClientConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// Never connects: ConnectAsync gives false and leaves the state Disconnected with the reason
    /// in LastConnectionErrorMessage, outbound messages are dropped, requests fail and no message
    /// ever arrives for the handlers.
    /// </summary>
    public abstract class HubClient
    {
        public const string NotConnectedMessage = "No hub is reachable: not connected.";

        protected HubClient(string configUrl)
        {
            ConfigUrl = configUrl;
        }

        public string ConfigUrl { get; }

        public MagHubClientConnectionState ConnectionState { get; private set; }

        public string LastConnectionErrorMessage { get; private set; }

        public Task<bool> ConnectAsync()
        {
            ConnectionState = MagHubClientConnectionState.Disconnected;
            LastConnectionErrorMessage = NotConnectedMessage;
            return Task.FromResult(false);
        }

        /// <summary>
        /// Returns false: there is no hub to send to.
        /// </summary>
        public bool PostOutboundMessage(object message)
        {
            return false;
        }

        public Task<TReply> SendRequestAsync<TReply>(object message)
        {
            return Task.FromException<TReply>(new InvalidOperationException(NotConnectedMessage));
        }

        public void On<TMessage>(Action<TMessage> handler)
        {
        }
    }

    public class SentinelClient : HubClient
    {
        public SentinelClient(string configUrl)
            : base(configUrl)
        {
        }

        public long SentinelID { get; }

        public string SentinelUniqueID { get; }
    }

    public class MagnetoClient : HubClient
    {
        public MagnetoClient(string configUrl)
            : base(configUrl)
        {
        }

        public string MagnetoUniqueID { get; }
    }
}
