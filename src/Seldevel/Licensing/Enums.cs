using Remoting;

namespace Seldevel.Licensing
{
    /// <summary>
    /// Edition values as LicenseTypeShim gives them; Unknown is zero (unset), NoChange asks to keep
    /// the current mode.
    /// </summary>
    [Contract(1)]
    public enum LicenseStatusMode
    {
        Unknown = 0,
        Standard = 1,
        Professional = 3,
        Free = 100,
        NoChange = -1
    }

    /// <summary>
    /// Values as SubscriptionStatusShim gives them.
    /// </summary>
    [Contract(1)]
    public enum SubscriptionStatus
    {
        Terminated = 0,
        Active = 1,
        Cancelled = 2,
        Failed = 3,
        ExpiredNoServer = 4
    }

    /// <summary>
    /// None is zero, so a licence never checked has no invalid reason.
    /// </summary>
    [Contract(1)]
    public enum InvalidReason
    {
        None,
        InvalidKeyString,
        WrongProduct
    }
}
