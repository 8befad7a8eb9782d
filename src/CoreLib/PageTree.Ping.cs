using System;
using System.Threading.Tasks;

namespace CoreLib
{
    public partial class PageTree
    {
        /// <summary>
        /// Repeats the running remote scan's start request (same sentinel, request id and
        /// protocols); set by StartRemoteScan once the agent accepted the start.
        /// </summary>
        private Func<Task<bool>> remoteScanPing;

        /// <summary>
        /// Sent every 5 seconds while a remote scan runs, so the agent's idle timer (20 seconds,
        /// DirectoryAttribute) restarts and its scan goes on.
        /// </summary>
        private Task<bool> PeriodicPing()
        {
            return this.remoteScanPing?.Invoke() ?? Task.FromResult(false);
        }

        /// <summary>
        /// A controller for scans from this machine, as the start creates it: the system's ping for
        /// the sweep, the kernel's address table, the reverse name lookup of this platform, and the
        /// vendor table loading (as DirectoryAttribute starts it for an agent's scan).
        /// </summary>
        public static PageTree CreateLocal()
        {
            var tree = new PageTree(
                () => new PingLineConverter(),
                () => new ArpTableReader(),
                () => AssemblyHelper.QuoteDirectory ? (TextFileResolver)ReverseDnsResolver.Instance : PathSerializer.aqu);
            tree.DeviceDiscoveryEngine.AllocateDirectory();
            return tree;
        }
    }
}
