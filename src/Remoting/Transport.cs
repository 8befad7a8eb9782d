using System;
using System.Collections.Concurrent;

namespace Remoting
{
    public enum ConnectionState
    {
        Connected,
        Disconnected
    }

    public delegate void ConnectionChangedHandler(IClientTransport transport, ConnectionState state);

    /// <summary>
    /// Thrown when a call or subscription names an object that is not (or no longer) registered.
    /// </summary>
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(string contractID)
            : base("Service not found: " + contractID)
        {
        }
    }

    public interface IServerTransport
    {
        void Register(string contractID, object service);
        void Unregister(string contractID);
    }

    public interface IClientTransport
    {
        event ConnectionChangedHandler ConnectionChangedEvent;

        /// <summary>
        /// The object registered under contractID; throws ServiceNotFoundException when there is
        /// none.
        /// </summary>
        object GetService(string contractID);
    }

    /// <summary>
    /// Server end of the in-process pair: a table of the registered objects.
    /// </summary>
    public class InProcessServerTransport : IServerTransport, IDisposable
    {
        private readonly ConcurrentDictionary<string, object> services = new ConcurrentDictionary<string, object>();

        internal event Action Closed;

        public void Register(string contractID, object service)
        {
            services[contractID] = service;
        }

        public void Unregister(string contractID)
        {
            services.TryRemove(contractID, out _);
        }

        internal object GetService(string contractID)
        {
            object service;
            if (!services.TryGetValue(contractID, out service))
                throw new ServiceNotFoundException(contractID);
            return service;
        }

        /// <summary>
        /// Forgets every object and tells the joined client transports that the link is gone.
        /// </summary>
        public void Dispose()
        {
            services.Clear();
            Closed?.Invoke();
        }
    }

    /// <summary>
    /// Client end of the in-process pair, joined to one server transport.
    /// </summary>
    public class InProcessClientTransport : IClientTransport
    {
        private readonly InProcessServerTransport server;

        public InProcessClientTransport(InProcessServerTransport server)
        {
            this.server = server;
            server.Closed += () => ConnectionChangedEvent?.Invoke(this, ConnectionState.Disconnected);
        }

        public event ConnectionChangedHandler ConnectionChangedEvent;

        public object GetService(string contractID)
        {
            return server.GetService(contractID);
        }
    }
}
