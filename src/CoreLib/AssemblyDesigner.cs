using System;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// The edition checks of a licence: each reads the effective mode, the cloud flag or the
    /// maintenance date the licence carries.
    /// </summary>
    internal sealed class AssemblyDesigner
    {
        internal static bool QuoteDirectory(ILicense license)
        {
            return license.EffectiveMode == LicenseStatusMode.Free;
        }

        internal static bool PublishAssembly(ILicense license)
        {
            return license.EffectiveMode == LicenseStatusMode.Standard;
        }

        internal static bool AllocateDirectory(ILicense license)
        {
            return license.EffectiveMode == LicenseStatusMode.Professional;
        }

        internal static bool DisposeAddin(RemoteLicense license)
        {
            return license.CloudConnectEnabled;
        }

        internal static bool ViewOutline(RemoteLicense license)
        {
            return DateTime.UtcNow <= license.MaintenanceGoodThrough;
        }
    }
}
