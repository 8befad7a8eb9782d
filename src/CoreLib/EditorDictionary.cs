using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Seldevel.PacketGenerator;


namespace CoreLib
{
    /// <summary>
    /// Caches interface data by id and rebuilds the cache when the system reports an address or
    /// availability change; must be disposed to unhook those static events.
    /// </summary>
    public class EditorDictionary : IDisposable
    {
        private readonly Dictionary<string, NetworkInterfaceData> cache;
        private bool disposed;
        /// <summary>
        /// Optional provider of display names; when null, a shared default is used instead.
        /// </summary>
        public static XmlFileStack zy;

        public EditorDictionary()
        {
            cache = new Dictionary<string, NetworkInterfaceData>();
            NetworkChange.NetworkAddressChanged += OnNetworkChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
        }

        public bool AllocateDirectory()
        {
            lock (cache)
                return cache.Count == 0;
        }

        public void PublishAssembly()
        {
            lock (cache)
                cache.Clear();
        }

        /// <summary>
        /// Runs on a system thread. It refreshes only ids already cached and drops those whose
        /// interface is gone.
        /// </summary>
        void OnNetworkChanged(object sender, EventArgs e)
        {
            lock (cache)
            {
                var cached = cache.Values.ToArray();
                cache.Clear();
                foreach (var networkInterfaceData in cached)
                {
                    // Re-entering the same lock from this thread is allowed because Monitor locks
                    // are reentrant.
                    var refreshed = ViewOutline(networkInterfaceData.NetworkInterface.Id);
                    if (refreshed is null)
                        continue;
                    cache[refreshed.NetworkInterface.Id] = refreshed;
                }
            }
        }

        public NetworkInterfaceData ViewOutline(string id)
        {
            NetworkInterfaceData result;

            lock (cache)
            {
                if (cache.TryGetValue(id, out result))
                    return result;
                // On a cache miss the whole interface list is enumerated under the lock; only a
                // matching id is stored.
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                for (var i = 0; i < (int)ProjectType.QuoteDirectory(networkInterfaces); i++)
                {
                    var networkInterface = networkInterfaces[i];
                    if (string.Equals(networkInterface.Id, id, StringComparison.Ordinal))
                    {
                        var value = networkInterface.QuoteDirectory(null, null, StubStack.currentFilter);
                        cache[id] = value;
                        return value;
                    }
                }

                // An unknown id gets a shared fallback value, which is never cached, so a later
                // lookup scans again.
                result = ActivityLoader.currentFilter;
            }

            return result;
        }

        ~EditorDictionary()
        {
            QuoteDirectory(false);
        }

        public void Dispose()
        {
            QuoteDirectory(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded so the events are unhooked only once, whether reached from Dispose or the
        /// finalizer.
        /// </summary>
        protected virtual void QuoteDirectory(bool disposing)
        {
            if (disposed == true)
                return;
            disposed = true;
            NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
        }

        public delegate Dictionary<string, string> XmlFileStack();

        /// <summary>
        /// Lists interfaces that are up, not loopback, have an IPv4 or IPv6 gateway and have at
        /// least one such unicast address; a failure on one interface is reported and skipped.
        /// </summary>
        public static NetworkInterfaceData[] BuildCondition(Action<Exception> onError)
        {
            var networkInterfaceList = new List<NetworkInterfaceData>();

            // Copied to a local so a concurrent change between the null check and the call cannot
            // cause a null invocation.
            var provider = zy;
            var partnerDictionary = provider == null ? StubStack.currentFilter : provider();

            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            for (var i = 0; i < (int)ProjectType.QuoteDirectory(networkInterfaces); i++)
            {
                var networkInterface = networkInterfaces[i];

                try
                {
                    if (networkInterface.OperationalStatus != OperationalStatus.Up)
                        continue;
                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    var ipProperties = networkInterface.GetIPProperties();
                    if (!ipProperties.GatewayAddresses.Any(x => x.Address.AddressFamily == AddressFamily.InterNetwork ||
                                                                x.Address.AddressFamily == AddressFamily.InterNetworkV6))
                        continue;
                    var addresses = ipProperties.AllocateDirectory();
                    if ((int)DeviceManager.QuoteDirectory(addresses) != 0)
                        networkInterfaceList.Add(networkInterface.QuoteDirectory(ipProperties, addresses, partnerDictionary));
                }
                catch (Exception e)
                {
                    onError(e);
                }
            }

            return networkInterfaceList.ToArray();
        }
    }
}
