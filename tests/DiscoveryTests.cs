using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using MacAddressVendorLookup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Network discovery (PageTree). The scan runs in a network namespace the test makes, whose only
    /// non-loopback interface holds 127.0.0.1/30, so the ping sweep covers that loopback range and
    /// nothing leaves this machine; SSDP asks a responder on loopback.
    /// </summary>
    public partial class DiscoveryTests
    {
        [Fact]
        public async Task VendorLookupByPrefix()
        {
            var reader = new MacVendorBinaryReader();
            using (var stream = await ManufBinResource.GetStream())
                await reader.Init(stream);
            var matcher = new AddressMatcher(reader);
            Assert.Equal("Raspberry Pi Foundation", matcher.FindInfo(PhysicalAddress.Parse("B8-27-EB-12-34-56")).Organization);
            Assert.Null(matcher.FindInfo(PhysicalAddress.Parse("02-00-00-12-34-56")));
        }
    }

    public partial class DiscoveryTests
    {
        const string Setup = "ip link set lo up; ip link add v0 type veth peer name v1; ip link set v1 up; "
            + "ip addr add 127.0.0.1/30 dev v0; ip link set v0 up; ip route add default via 127.0.0.2";

        [Fact]
        public void ScanThroughPageTree()
        {
            if (Environment.GetEnvironmentVariable("DISCOVERY_NETNS") == null)
            {
                // Runs this test again inside a new network namespace.
                var command = Setup + "; DISCOVERY_NETNS=1 exec dotnet test " + typeof(DiscoveryTests).Assembly.Location
                    + " --filter FullyQualifiedName=Tests.DiscoveryTests.ScanThroughPageTree";
                var start = new ProcessStartInfo("unshare", new[] { "-n", "sh", "-c", command }) { RedirectStandardOutput = true };
                using (var process = Process.Start(start))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.True(process.ExitCode == 0 && System.Text.RegularExpressions.Regex.IsMatch(output, @"Passed:\s+1\b"), output);
                }
                return;
            }
            using (var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                SsdpRadar.FinderService.SearchEndPoint = (IPEndPoint)responder.Client.LocalEndPoint;
                Task.Run(async () =>
                {
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nSERVER: Responder/1.0\r\nST: upnp:rootdevice\r\n\r\n");
                    while (true)
                        await responder.SendAsync(reply, reply.Length, (await responder.ReceiveAsync()).RemoteEndPoint);
                });
                var tree = PageTree.CreateLocal();
                tree.StartScan();
                Assert.True(tree.IsRunning);
                string[] loopback = null;
                for (var i = 0; i < 150 && (loopback == null || loopback[6] == "" || !loopback[3].Contains(Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME)); i++)
                {
                    Thread.Sleep(100);
                    loopback = tree.GetProgressLog().Select(line => line.Split((char)179)).FirstOrDefault(fields => fields[0] == "127.0.0.1");
                }
                // One entry, found by the sweep (with its latency) and by SSDP.
                Assert.Contains(Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME, loopback[3]);
                Assert.Contains("Responder/1.0", loopback[4]);
                Assert.True(float.Parse(loopback[6], System.Globalization.CultureInfo.InvariantCulture) >= 0);
                tree.StopScan();
                Assert.False(tree.IsRunning);
                Assert.Null(tree.GetProgressLog());
            }
        }

        [Fact]
        public void NothingToScanGivesTheCodesError()
        {
            var tree = PageTree.CreateLocal();
            Exception error = null;
            tree.Error += e => error = e;
            foreach (var activator in tree.ProtocolActivators)
                activator.IsEnabled = false;
            tree.StartScan();
            Assert.False(tree.IsRunning);
            Assert.Equal(SymbolList.ERROR_NO_PROTOCOL, error.Message);
        }

        [Fact]
        public void SameHostFromTwoSourcesIsOneEntry()
        {
            var control = new ControlEditor();
            var types = new System.Collections.Generic.List<VectorTable>();
            control.QuoteDirectory += e => types.Add(e.Type);
            var ip = IPAddress.Parse("127.0.0.1");
            control.AllocateDirectory(ip, () => new DeviceInfo(ip) { DiscoveryProtocols = new[] { "ping" }, PingLatency = 0.05f }, null);
            control.AllocateDirectory(ip, () => new DeviceInfo(ip), entry =>
            {
                entry.DiscoveryProtocols = entry.DiscoveryProtocols.DisposeAddin("ssdp");
                entry.Descriptions = new[] { "Responder/1.0" };
                return true;
            });
            var line = Assert.Single(control.DisposeAddin()).Split((char)179);
            Assert.Equal(new[] { VectorTable.logMap, VectorTable.currentFilter }, types);
            Assert.Equal("127.0.0.1", line[0]);
            Assert.Contains("ping", line[3]);
            Assert.Contains("ssdp", line[3]);
            Assert.Equal("Responder/1.0", line[4]);
            Assert.Equal("0.05", line[6]);
        }
    }
}
