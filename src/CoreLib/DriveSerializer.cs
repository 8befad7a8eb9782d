using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// The licence as the server side holds it. Its entitlement comes only from a signed bundle
    /// the licence server sent (BuildCondition); the stored activation (the service's PluginTree)
    /// gives the key and the chosen mode. Without a valid bundle only Free is allowed.
    /// </summary>
    public class DriveSerializer : ILicense, IDisposable
    {
        /// <summary>
        /// The machine identity the bundle signature is checked against.
        /// </summary>
        public static string currentFilter;

        readonly TreeNodeAttribute service;
        DeploymentType bundle;

        public DriveSerializer(TreeNodeAttribute service)
        {
            this.service = service;
            ID = Guid.NewGuid().ToString("N");
            BuildDate = File.GetLastWriteTimeUtc(typeof(DriveSerializer).Assembly.Location);
            ProgramVersion = typeof(DriveSerializer).Assembly.GetName().Version.ToString();
            AllowedModes = new List<LicenseStatusMode> { LicenseStatusMode.Free };
            EntitledMode = LicenseStatusMode.Free;
            AttemptedMode = LicenseStatusMode.Free;
            EffectiveMode = LicenseStatusMode.Free;
            Source = EntitlementSource.None;
            // Every licence handed out can later be applied or refreshed by its ID.
            service.ReplacePlugin(this);
        }

        public string ID { get; private set; }
        public List<LicenseStatusMode> AllowedModes { get; private set; }
        public LicenseStatusMode EntitledMode { get; private set; }
        public LicenseStatusMode AttemptedMode { get; private set; }
        public LicenseStatusMode EffectiveMode { get; private set; }
        public EntitlementSource Source { get; private set; }
        public InvalidReason InvalidReason { get; private set; }
        public bool Applied { get; private set; }
        public DateTime BuildDate { get; private set; }
        public string ProgramVersion { get; private set; }
        public string MachineID { get; set; }
        public ExceptionBundle ExceptionBundle { get; set; }
        public string LicenseKeyCode { get; private set; }
        public string Username { get; private set; }
        public string Email { get; private set; }
        public string MessageForUser { get; private set; }
        public DateTime IssueDate { get; private set; }
        public DateTime ExpirationDate { get; private set; }
        public DateTime? StopDate { get; private set; }
        public int LicenseCount { get; private set; }
        public DateTime MaintenanceGoodThrough { get; private set; }
        public string MaintenanceMessage { get; private set; }
        public string MaintenanceURL { get; private set; }
        public bool IsSubscription { get; private set; }
        public DateTime SubscriptionRenewalDate { get; private set; }
        public SubscriptionStatus SubscriptionStatus { get; private set; }
        public bool SubscriptionNeedsServerCheck { get; private set; }
        public bool ServerCheckPending { get; private set; }
        public bool CanContinueOveruse { get; private set; }
        public string OveruseMessage { get; private set; }
        public string OveruseOverrideKey { get; private set; }
        public bool CloudConnectEnabled { get; private set; }
        public bool SimulatorEnabled { get; private set; }

        // No trial is granted: nothing stored gives a trial start, so these keep their defaults.
        public bool ActiveTrial { get; private set; }
        public bool TrialExpired { get; private set; }
        public int TrialDaysRemaining { get; private set; }
        public int TrialRunCount { get; private set; }
        public int DaysRunInTrial { get; private set; }
        public DateTime TrialExpirationDate { get; private set; }
        public DateTime InstallDate { get; private set; }

        public bool Entitled
        {
            get { return AllowedModes != null && AllowedModes.Contains(EffectiveMode); }
        }

        public string[] DebugInfo
        {
            get { return PublishAssembly(true, false); }
        }

        public bool IsFreeMode() { return AssemblyDesigner.QuoteDirectory(this); }
        public bool IsProMode() { return AssemblyDesigner.AllocateDirectory(this); }

        /// <summary>
        /// Parses and checks a key locally, without the licence server.
        /// </summary>
        public static bool DisconnectImage(string licenseKey, out LicenseDetails parsedKey, out string error)
        {
            return LicenseKeyComponents.TryParseAndValidateRemoteLicenseKey(licenseKey, out parsedKey, out error);
        }

        /// <summary>
        /// The local check of a key: a key that does not parse is refused with the parser's reason.
        /// A well-formed key entitles nothing until the server sends a bundle for it.
        /// </summary>
        public void TestDeployment(string licenseKey, string username)
        {
            LicenseKeyCode = licenseKey;
            Username = username;
            if (!DisconnectImage(licenseKey, out LicenseDetails parsedKey, out string error))
            {
                InvalidReason = InvalidReason.InvalidKeyString;
                MessageForUser = error;
            }
        }

        /// <summary>
        /// Takes the state of a bundle from the licence server. It entitles its edition only when
        /// the signature is valid, the key is accepted, it is for this machine, and neither its
        /// expiration, stop date nor subscription term has passed.
        /// </summary>
        public void BuildCondition(DeploymentType bundle, string licenseKey, string username)
        {
            this.bundle = bundle;
            LicenseKeyCode = licenseKey;
            Username = username;
            Email = bundle.Email;
            MessageForUser = bundle.Message;
            IssueDate = bundle.RequestIssuedTime;
            ExpirationDate = bundle.Expiration;
            StopDate = bundle.StopDate;
            LicenseCount = bundle.LicenseCount;
            MaintenanceGoodThrough = bundle.MaintenanceExpiration;
            MaintenanceMessage = bundle.MaintenanceMessage;
            MaintenanceURL = bundle.MaintenanceUrl?.ToString();
            IsSubscription = bundle.IsSubscription;
            SubscriptionRenewalDate = bundle.SubRenew;
            SubscriptionStatus = bundle.SubscriptionStatus;
            SubscriptionNeedsServerCheck = bundle.IsSubscription && bundle.RebuildConfig;
            CanContinueOveruse = bundle.Overuse && bundle.CanOveruseOverride;
            OveruseMessage = bundle.OveruseMessage;
            OveruseOverrideKey = bundle.OveruseOverride;
            CloudConnectEnabled = bundle.CloudConnectEnabled;
            ServerCheckPending = false;

            bool valid = bundle.ValidSignature && bundle.KeyOK
                && string.Equals(bundle.MachineSpecificID, MachineID, StringComparison.Ordinal)
                && !bundle.ChangeDomain && !bundle.BuildCondition && !SubscriptionNeedsServerCheck && !bundle.Overuse;
            if (valid)
            {
                Source = EntitlementSource.Bundle;
                EntitledMode = bundle.Edition;
                AllowedModes = ModesUpTo(bundle.Edition);
            }
            else
            {
                Source = EntitlementSource.None;
                EntitledMode = LicenseStatusMode.Free;
                AllowedModes = new List<LicenseStatusMode> { LicenseStatusMode.Free };
            }
            EffectiveMode = AllowedModes.Contains(AttemptedMode) ? AttemptedMode : EntitledMode;
        }

        static List<LicenseStatusMode> ModesUpTo(LicenseStatusMode edition)
        {
            var modes = new List<LicenseStatusMode> { LicenseStatusMode.Free };
            if (edition == LicenseStatusMode.Standard || edition == LicenseStatusMode.Professional)
            {
                modes.Add(LicenseStatusMode.Standard);
            }
            if (edition == LicenseStatusMode.Professional)
            {
                modes.Add(LicenseStatusMode.Professional);
            }
            return modes;
        }

        /// <summary>
        /// Rebuilds the licence from the stored activation: its key and chosen mode. A stored key
        /// is checked with the licence server later, at the time the back-off allows.
        /// </summary>
        public void RebuildConfig()
        {
            var stored = service.RebuildConfig;
            MachineID = PackageSerializer.ProductInfo.PublishAssembly;
            LicenseKeyCode = stored.LicenseKey;
            if (!string.IsNullOrEmpty(LicenseKeyCode))
            {
                ServerCheckPending = true;
                service.Scheduler.Schedule(service.BuildSelection(DateTime.UtcNow), Refresh);
            }
            AttemptedMode = stored.LicenseMode;
            EffectiveMode = AllowedModes.Contains(AttemptedMode) ? AttemptedMode : EntitledMode;
        }

        /// <summary>
        /// Makes this licence the one in use with the mode asked for; a mode it is not entitled to
        /// falls back to the entitled mode. The key and mode go into the stored activation, which
        /// the service saves.
        /// </summary>
        public void BuildSelection(LicenseStatusMode mode)
        {
            AttemptedMode = mode;
            EffectiveMode = AllowedModes.Contains(mode) ? mode : EntitledMode;
            Applied = true;
            ClearDomain(mode);
        }

        /// <summary>
        /// Records the key and mode in the stored activation only, for the next start.
        /// </summary>
        public void ClearDomain(LicenseStatusMode mode)
        {
            var stored = service.RebuildConfig;
            stored.LicenseMode = mode;
            stored.LicenseKey = LicenseKeyCode;
        }

        /// <summary>
        /// Changes the mode of the licence in use and saves it.
        /// </summary>
        public void Apply(LicenseStatusMode mode)
        {
            BuildSelection(mode);
            service.ChangeAssembly(mode);
        }

        public void RefreshFromServer()
        {
            service.Scheduler.Schedule(DateTime.UtcNow, Refresh);
        }

        /// <summary>
        /// Asks again with the overuse override the bundle allowed; nothing happens when it allowed
        /// none.
        /// </summary>
        public void ContinueOveruse()
        {
            if (CanContinueOveruse)
            {
                service.Scheduler.Schedule(DateTime.UtcNow, () => Request(OveruseOverrideKey));
            }
        }

        Task Refresh()
        {
            return Request(null);
        }

        async Task Request(string overuseOverride)
        {
            if (string.IsNullOrEmpty(LicenseKeyCode))
            {
                return;
            }
            try
            {
                var response = await service.ClearDevice(LicenseKeyCode, Username, Email, true, overuseOverride).ConfigureAwait(false);
                BuildCondition(response, LicenseKeyCode, Username);
            }
            catch (Exception e)
            {
                SearchAssistant(e);
                // The next try waits out the back-off of the failures so far.
                service.Scheduler.Schedule(service.BuildSelection(DateTime.UtcNow), Refresh);
                // A failed request (ProjectEditor) is only recorded; anything else is reported.
                if (PaneQueue.QuoteDirectory(e) == null)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Records a failed server request on this licence; its entitlement stays as it was.
        /// </summary>
        public void SearchAssistant(Exception e)
        {
            ExceptionBundle = new ExceptionBundle(e);
            MessageForUser = e.Message;
            ServerCheckPending = true;
        }

        /// <summary>
        /// Lines describing the licence for support; the key and the bundle's signed values only
        /// when asked for.
        /// </summary>
        public string[] PublishAssembly(bool incBundleValues, bool includeKey)
        {
            var lines = new List<string>
            {
                $"{nameof(ID)}={ID}",
                $"{nameof(Source)}={Source}",
                $"{nameof(EntitledMode)}={EntitledMode}",
                $"{nameof(AttemptedMode)}={AttemptedMode}",
                $"{nameof(EffectiveMode)}={EffectiveMode}",
                $"{nameof(InvalidReason)}={InvalidReason}",
                $"{nameof(MachineID)}={MachineID}",
                $"{nameof(ExpirationDate)}={ExpirationDate:o}",
                $"{nameof(ServerCheckPending)}={ServerCheckPending}",
                $"{nameof(MessageForUser)}={MessageForUser}",
                $"{nameof(ProgramVersion)}={ProgramVersion}"
            };
            if (includeKey)
            {
                lines.Add($"{nameof(LicenseKeyCode)}={LicenseKeyCode}");
            }
            if (incBundleValues && bundle != null)
            {
                lines.AddRange(bundle.QuoteDirectory().Split('\n'));
            }
            return lines.ToArray();
        }

        public void Dispose()
        {
        }
    }
}
