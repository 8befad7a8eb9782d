using System;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// The edition, cloud and maintenance checks a licence answers, read from the licence itself.
    /// </summary>
    internal sealed class AssemblyDesigner
    {
        internal static bool QuoteDirectory(ILicense currentFilter)
        {
            return currentFilter.EffectiveMode == LicenseStatusMode.Free;
        }

        internal static bool PublishAssembly(RemoteLicense currentFilter)
        {
            return currentFilter.EffectiveMode == LicenseStatusMode.Standard;
        }

        internal static bool AllocateDirectory(RemoteLicense currentFilter)
        {
            return currentFilter.EffectiveMode == LicenseStatusMode.Professional;
        }

        internal static bool DisposeAddin(RemoteLicense currentFilter)
        {
            return currentFilter.CloudConnectEnabled;
        }

        /// <summary>Maintenance is active through the whole of its last day.</summary>
        internal static bool ViewOutline(RemoteLicense currentFilter)
        {
            return DateTime.Now.Date <= currentFilter.MaintenanceGoodThrough.Date;
        }
    }
}
