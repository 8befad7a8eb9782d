using Remoting;
using Seldevel.ExceptionManagement;

namespace Seldevel.Licensing
{
    /// <summary>
    /// A licence snapshot; RemoteLicense implements it.
    /// </summary>
    [Contract(1)]
    public interface ILicense
    {
        [Member(1)]
        string ID { get; }

        [Member(2)]
        LicenseStatusMode EffectiveMode { get; }

        [Member(3)]
        EntitlementSource Source { get; }

        [Member(4)]
        ExceptionBundle ExceptionBundle { get; }

        [Member(5)]
        bool CloudConnectEnabled { get; }

        bool IsFreeMode();

        bool IsProMode();
    }

    /// <summary>
    /// The licence service; TreeNodeAttribute serves it and FunctionInfo calls it.
    /// </summary>
    public interface ILicenseService
    {
        ILicense GetCurrent();
        void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode);
        void ContinueOveruse(string licenseID);
        void RefreshFromServer(string licenseID);
        string[] GetDebugInfo(bool incBundleValues, bool includeKey);
    }
}
