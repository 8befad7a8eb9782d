using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using CoreLib;
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Stands in for the collector, which hands out StoreInfo objects (its own members are named
    /// only by hidden strings).
    /// </summary>
    public class HostTable : RemotableService
    {
        public readonly List<StoreInfo> Hosts = new List<StoreInfo>();

        public HostTable(IServerTransport transport) : base(transport, "hostTable", true) { }

        public StoreInfo GetHostEvents(int hostID)
        {
            StoreInfo host = new StoreInfo(hostID, Transport);
            Hosts.Add(host);
            return host;
        }

        public StoreInfo[] GetAll() => Hosts.ToArray();

        public void Fail() => throw new InvalidOperationException("sync");

        public async Task<int> FailAsync()
        {
            await Task.Yield();
            throw new TimeoutException("async");
        }
    }

    public class HostTableProxy : Remotable
    {
        public HostTableProxy(IClientTransport transport) : base("hostTable", transport) { }

        public IHostEvents GetHostEvents(int hostID) => DoRemoteFunction<IHostEvents>(GetMemberName(), hostID);

        public IHostEvents[] GetAll() => DoRemoteFunction<IHostEvents[]>(GetMemberName());

        public void Fail() => DoRemoteFunction(GetMemberName());

        public Task<int> FailAsync() => DoRemoteFunctionAsync<int>(GetMemberName());
    }

    public class TraceArgs : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
    }

    public class RemotingTests
    {
        private readonly InProcessServerTransport server = new InProcessServerTransport();
        private readonly InProcessClientTransport client;
        private readonly HostTable table;
        private readonly HostTableProxy proxy;

        public RemotingTests()
        {
            client = new InProcessClientTransport(server);
            table = new HostTable(server);
            proxy = new HostTableProxy(client);
        }

        [Fact]
        public async Task StoreInfoReachesClientAsHostEventProxyAndForwardsTraceHop()
        {
            IHostEvents events = proxy.GetHostEvents(7);

            HostEventProxy hostProxy = Assert.IsType<HostEventProxy>(events);
            Assert.Equal(7, hostProxy.HostID);
            Assert.Equal(table.Hosts[0].ContractID, events.ContractID);
            Assert.Same(client, hostProxy.Transport);

            TaskCompletionSource<ITraceEventArgs> received = new TaskCompletionSource<ITraceEventArgs>();
            events.TraceHop += args => received.TrySetResult(args);
            ITraceEventArgs sent = DispatchProxy.Create<ITraceEventArgs, TraceArgs>();
            table.Hosts[0].PublishAssembly(sent);

            Assert.Same(sent, await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void ArrayElementsGoThroughTheSurrogate()
        {
            proxy.GetHostEvents(1);
            proxy.GetHostEvents(2);

            IHostEvents[] all = proxy.GetAll();

            Assert.Equal(2, all.Length);
            Assert.All(all, e => Assert.Same(client, Assert.IsType<HostEventProxy>(e).Transport));
            Assert.Equal(2, all[1].HostID);
        }

        [Fact]
        public void DisposedServiceIsNotFound()
        {
            IHostEvents events = proxy.GetHostEvents(3);
            table.Hosts[0].Dispose();
            Assert.Throws<ServiceNotFoundException>(() => events.TraceHop += args => { });

            table.Dispose();
            Assert.Throws<ServiceNotFoundException>(() => proxy.GetHostEvents(4));
        }

        [Fact]
        public async Task ServerExceptionsArriveUnwrapped()
        {
            Assert.Equal("sync", Assert.Throws<InvalidOperationException>(() => proxy.Fail()).Message);
            Assert.Equal("async", (await Assert.ThrowsAsync<TimeoutException>(() => proxy.FailAsync())).Message);
        }
    }
}
