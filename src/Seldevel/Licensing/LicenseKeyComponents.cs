namespace Seldevel.Licensing
{
    /// <summary>
    /// A licence key after parsing.
    /// </summary>
    public class LicenseDetails
    {
    }

    public static class LicenseKeyComponents
    {
        /// <summary>
        /// The key format is not known here, so no key is accepted: always false, with the
        /// InvalidKeyString reason as the error.
        /// </summary>
        public static bool TryParseAndValidateRemoteLicenseKey(string licenseKey, out LicenseDetails details, out string error)
        {
            details = null;
            error = nameof(InvalidReason.InvalidKeyString);
            return false;
        }
    }
}
