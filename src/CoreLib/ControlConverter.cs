using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// The system-state snapshot an exception bundle carries: report lines and the names of the
    /// running processes, both taken when it is made.
    /// </summary>
    public class ControlConverter
    {
        private readonly List<string> state;

        /// <summary>
        /// Names of the running processes, sorted.
        /// </summary>
        public List<string> ajs;

        public ControlConverter(IEnumerable<string> state)
        {
            this.state = state.ToList();
            ajs = Process.GetProcesses().Select(p => p.ProcessName).OrderBy(n => n).ToList();
        }

        public List<string> AllocateDirectory()
        {
            return state;
        }

        /// <summary>
        /// The callback for StreamLoader.SetExceptionBundleSystemStates: the bundle gets the machine,
        /// the server's collectors and cache as system state and the licence service's debug lines
        /// as licence info, each read through DiagnosticsHelper.
        /// </summary>
        public static MenuItemFactory SystemStates(IPingServer server, ILicenseService licenseService)
        {
            return bundle =>
            {
                var token = CancellationToken.None;
                bundle.SetSystemState(new ControlConverter(new[]
                {
                    string.Format("OS: {0}, .NET {1}, {2} CPUs", RuntimeInformation.OSDescription, Environment.Version, Environment.ProcessorCount),
                    DiagnosticsHelper.GetCollectorInfoAsync(server, token).GetAwaiter().GetResult(),
                    DiagnosticsHelper.GetCacheInfoAsync(server, token).GetAwaiter().GetResult()
                }));
                bundle.LicenseInfo = DiagnosticsHelper.GetLicenseInfoAsync(licenseService, token).GetAwaiter().GetResult();
            };
        }
    }
}
