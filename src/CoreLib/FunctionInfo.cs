/*
 * Client-side proxy for a remote license service: most operations are forwarded by member name
 * through the base class's remote calls, and each call returning a RemoteLicense passes this proxy
 * to its ViewOutline before handing it back. The current license is cached as a task.
 * FetchCurrentAsync fills that cache, and the RemoteLicenseApplied event from the remote side
 * replaces it. GetCurrent reads the cache first and only fetches when it is empty.
 */
using Remoting;
using System;
using System.Threading.Tasks;
using Seldevel.Licensing;

namespace CoreLib
{
    public class FunctionInfo : Remotable, ILicenseService
    {
        /// <summary>
        /// Holds a task rather than a value, so a fetch still in flight is shared: GetCurrent waits
        /// on it instead of starting a second remote call. It stays null until the first fetch or
        /// pushed license.
        /// </summary>
        private Task<RemoteLicense> currentLicense;


        public FunctionInfo(string objectPath, IClientTransport transport) : base(objectPath, transport)
        {
            // Subscribing here keeps the cache in step with licenses pushed by the remote side for
            // the whole life of the proxy.
            RemoteLicenseApplied += UpdateLicense;
        }

        public string[] GetDebugInfo(bool incBundleValues, bool includeKey)
        {
            return DoRemoteFunction<string[]>(GetMemberName(), incBundleValues, includeKey);
        }

        public event DirectoryType LicenseApplied;

        /// <summary>
        /// Handlers are registered with the remote object through SubscribeEvent rather than stored
        /// locally; LicenseApplied is the local event raised after the cache is updated.
        /// </summary>
        public event DirectoryType RemoteLicenseApplied
        {
            add { SubscribeEvent(value); }
            remove { UnsubscribeEvent(value); }
        }

        public async Task<RemoteLicense> FetchCurrentAsync()
        {
            // The task is stored before awaiting so GetCurrent can join it. If the remote call
            // fails, the faulted task stays cached and GetCurrent rethrows until a later fetch or
            // pushed license replaces it.
            currentLicense = DoRemoteFunctionAsync<RemoteLicense>(nameof(GetCurrent));
            return await currentLicense;
        }

        private void UpdateLicense(ILicense license)
        {
            // The cast throws InvalidCastException if the pushed license is not a RemoteLicense.
            currentLicense = Task.FromResult((RemoteLicense)license);
            if (LicenseApplied != null)
                LicenseApplied(license);
        }

        public bool CanApplyLicenseKey(string licenseKey, out LicenseDetails parsedKey, out string error)
        {
            // Parsing and validation run locally, with no remote call.
            return LicenseKeyComponents.TryParseAndValidateRemoteLicenseKey(licenseKey, out parsedKey, out error);
        }

        public ILicense ValidateLicense()
        {
            var retval = DoRemoteFunction<RemoteLicense>(GetMemberName());
            retval.ViewOutline(this);
            return retval;
        }

        public async Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride)
        {
            var retval = await DoRemoteFunctionAsync<RemoteLicense>(GetMemberName(), licenseKey, username, email, overuseOverride);
            retval.ViewOutline(this);
            return retval;
        }

        public async Task<ILicense> HandlePowerUpUrl(Uri uri)
        {
            var retval = await DoRemoteFunctionAsync<RemoteLicense>(GetMemberName(), uri);
            retval.ViewOutline(this);
            return retval;
        }

        public ILicense GetCurrent()
        {
            // Blocks the caller. On the first call the cache is null, so it fetches. A cached task
            // whose result is null also triggers a fetch.
            return (currentLicense?.GetAwaiter().GetResult()) ?? FetchCurrentAsync().GetAwaiter().GetResult();
        }

        public void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode)
        {
            DoRemoteFunction(GetMemberName(), licenseID, effectiveMode);
        }

        public ILicense ChangeEffectiveMode(LicenseStatusMode mode)
        {
            var retval = DoRemoteFunction<RemoteLicense>(GetMemberName(), mode);
            retval.ViewOutline(this);
            return retval;
        }

        public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode)
        {
            DoRemoteFunction(GetMemberName(), licenseID, mode);
        }

        public void ContinueOveruse(string licenseID)
        {
            DoRemoteFunction(GetMemberName(), licenseID);
        }

        public void RefreshFromServer(string licenseID)
        {
            DoRemoteFunction(GetMemberName(), licenseID);
        }
    }
}
