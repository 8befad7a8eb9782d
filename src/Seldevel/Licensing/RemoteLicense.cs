/*
 * Holds a read-mostly snapshot of license state. The DriveSerializer constructor, also reached
 * through the implicit conversion, copies the license values across and then locks the object.
 * After that, guarded setters throw while the unguarded ones stay writable. Status questions are
 * answered locally from the copied fields (Registered, Entitled, IsOK) or by handing this object
 * to CoreLib.AssemblyDesigner. Apply, ContinueOveruse and RefreshFromServer forward the ID to an
 * ILicenseService, which must first be supplied through ViewOutline, since nothing else assigns
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.ExceptionManagement;

namespace Seldevel.Licensing
{
    [Remoting.ConstructClass(Remoting.ConstructType.Session)]
    public class RemoteLicense : ILicense, IDisposable
    {
        /// <summary>
        /// Set only by ViewOutline; until then it is null, and Apply, ContinueOveruse and
        /// RefreshFromServer fail with a NullReferenceException.
        /// </summary>
        private ILicenseService licenseService;
        /// <summary>
        /// Once true it is never cleared by this class, so the lock lasts for the object's
        /// lifetime; every setter that calls EnsureUnlocked checks it.
        /// </summary>
        private bool isLocked;
        private bool activeTrial;
        /// <summary>
        /// Null on a default-constructed instance, which makes DisposeAddin, and so Entitled and
        /// IsOK, return false.
        /// </summary>
        private List<LicenseStatusMode> allowedModes;
        private bool applied;
        private DateTime buildDate;
        private bool canContinueOveruse;
        private int daysRunInTrial;
        /// <summary>
        /// IsOK needs AttemptedMode to equal EntitledMode, while DisposeAddin checks EffectiveMode
        /// against AllowedModes; the three values are set independently of one another.
        /// </summary>
        private LicenseStatusMode entitledMode, effectiveMode, attemptedMode;
        private ExceptionBundle exceptionBundle;
        private DateTime expirationDate;
        private DateTime? stopDate;
        private string id;
        private DateTime installDate;
        private InvalidReason invalidReason;
        private bool isSubscription;
        private DateTime issueDate;
        private int licenseCount;
        private string licenseKeyCode, machineId;
        private DateTime maintenanceGoodThrough;
        private string maintenanceMessage, maintenanceUrl;
        private string messageForUser;
        private string overuseMessage;
        private string overuseOverrideKey;
        private string programVersion;
        private bool serverCheckPending, simulatorEnabled;
        private EntitlementSource source;
        private bool subscriptionNeedsServerCheck;
        private DateTime subscriptionRenewalDate;
        private SubscriptionStatus subscriptionStatus;
        private int trialDaysRemaining;
        private string email;
        private DateTime trialExpirationDate;
        private bool trialExpired;
        private int trialRunCount;
        private string username;
        private bool cloudConnectEnabled;

        /// <summary>
        /// Leaves the object unlocked with default field values, so every guarded setter accepts
        /// writes until LockLicense is called.
        /// </summary>
        public RemoteLicense() { }
        /// <summary>
        /// Copies the values one by one from the serializer; Email is not among them and stays
        /// null.
        /// </summary>
        public RemoteLicense(CoreLib.DriveSerializer license)
        {
            AllowedModes = license.AllowedModes;
            EffectiveMode = license.EffectiveMode;
            Applied = license.Applied;
            AttemptedMode = license.AttemptedMode;
            BuildDate = license.BuildDate;
            CanContinueOveruse = license.CanContinueOveruse;
            DaysRunInTrial = license.DaysRunInTrial;
            EntitledMode = license.EntitledMode;
            ExceptionBundle = license.ExceptionBundle;
            ExpirationDate = license.ExpirationDate;
            ID = license.ID;
            InstallDate = license.InstallDate;
            InvalidReason = license.InvalidReason;
            IsSubscription = license.IsSubscription;
            IssueDate = license.IssueDate;
            LicenseCount = license.LicenseCount;
            LicenseKeyCode = license.LicenseKeyCode;
            MachineID = license.MachineID;
            MaintenanceGoodThrough = license.MaintenanceGoodThrough;
            MaintenanceMessage = license.MaintenanceMessage;
            MaintenanceURL = license.MaintenanceURL;
            MessageForUser = license.MessageForUser;
            OveruseMessage = license.OveruseMessage;
            OveruseOverrideKey = license.OveruseOverrideKey;
            ProgramVersion = license.ProgramVersion;
            ServerCheckPending = license.ServerCheckPending;
            SimulatorEnabled = license.SimulatorEnabled;
            Source = license.Source;
            SubscriptionNeedsServerCheck = license.SubscriptionNeedsServerCheck;
            SubscriptionRenewalDate = license.SubscriptionRenewalDate;
            SubscriptionStatus = license.SubscriptionStatus;
            ActiveTrial = license.ActiveTrial;
            TrialDaysRemaining = license.TrialDaysRemaining;
            TrialExpirationDate = license.TrialExpirationDate;
            StopDate = license.StopDate;
            TrialExpired = license.TrialExpired;
            TrialRunCount = license.TrialRunCount;
            Username = license.Username;
            // DebugInfo goes through its own setter, which clones a non-null array before storing
            // it.
            DebugInfo = license.DebugInfo;
            CloudConnectEnabled = license.CloudConnectEnabled;

            // Must stay after every guarded assignment above: if it ran earlier, the next guarded
            // setter would throw from EnsureUnlocked.
            LockLicense();
        }

        /// <summary>
        /// Public and one-way: any caller can lock a default-constructed instance, and no member
        /// here unlocks it again.
        /// </summary>
        public void LockLicense()
        {
            isLocked = true;
        }
        /// <summary>
        /// Called at the top of the guarded setters; it throws a plain Exception whose message
        /// comes from SymbolList.QuoteDirectory, before the field is assigned, so the old value is
        /// kept.
        /// </summary>
        private void EnsureUnlocked()
        {
            if (isLocked)
            {
                throw new Exception(CoreLib.SymbolList.QuoteDirectory(39748));
            }
        }

        /// <summary>
        /// True only for the Bundle and KeyCode entitlement sources; every other Source value
        /// counts as unregistered.
        /// </summary>
        public bool Registered
        {
            get
            {
                return (Source == EntitlementSource.Bundle || Source == EntitlementSource.KeyCode);
            }
        }

        public bool Entitled
        {
            get
            {
                return DisposeAddin();
            }
        }

        /// <summary>
        /// Example: with AttemptedMode equal to EntitledMode and EffectiveMode listed in
        /// AllowedModes, the result is true; if the attempted mode differs from the entitled one,
        /// it is false whatever AllowedModes holds.
        /// </summary>
        public bool IsOK
        {
            get
            {
                return AttemptedMode == EntitledMode && Entitled;
            }
        }

        /// <summary>
        /// Guarded setter: once LockLicense has run, assigning throws and the stored value is kept.
        /// </summary>
        public bool ActiveTrial
        {
            get { return activeTrial; }
            set
            {
                EnsureUnlocked();
                activeTrial = value;
            }
        }
        /// <summary>
        /// Unguarded setter, so the list can be replaced even after LockLicense; the getter also
        /// hands out the list itself, whose contents callers can change.
        /// </summary>
        public List<LicenseStatusMode> AllowedModes
        {
            get { return allowedModes; }
            set { allowedModes = value; }
        }
        public bool Applied
        {
            get { return applied; }
            set
            {
                EnsureUnlocked();
                applied = value;
            }
        }
        public DateTime BuildDate
        {
            get { return buildDate; }
            set
            {
                EnsureUnlocked();
                buildDate = value;
            }
        }
        /// <summary>
        /// This and the other setters without EnsureUnlocked remain writable after locking. They
        /// cover the overuse, maintenance, subscription, server-check and simulator values, along
        /// with ExpirationDate and IssueDate.
        /// </summary>
        public bool CanContinueOveruse
        {
            get { return canContinueOveruse; }
            set { canContinueOveruse = value; }
        }
        public int DaysRunInTrial
        {
            get { return daysRunInTrial; }
            set
            {
                EnsureUnlocked();
                daysRunInTrial = value;
            }
        }
        public LicenseStatusMode EntitledMode
        {
            get { return entitledMode; }
            set
            {
                EnsureUnlocked();
                entitledMode = value;
            }
        }
        public LicenseStatusMode EffectiveMode
        {
            get { return effectiveMode; }
            set
            {
                EnsureUnlocked();
                effectiveMode = value;
            }
        }
        public LicenseStatusMode AttemptedMode
        {
            get { return attemptedMode; }
            set
            {
                EnsureUnlocked();
                attemptedMode = value;
            }
        }
        public ExceptionBundle ExceptionBundle
        {
            get { return exceptionBundle; }
            set { exceptionBundle = value; }
        }
        public DateTime ExpirationDate
        {
            get { return expirationDate; }
            set { expirationDate = value; }
        }
        /// <summary>
        /// Nullable, unlike the other dates, so a missing stop date reads as null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? StopDate
        {
            get { return stopDate; }
            set
            {
                EnsureUnlocked();
                stopDate = value;
            }
        }
        public string ID
        {
            get { return id; }
            set
            {
                EnsureUnlocked();
                id = value;
            }
        }
        public DateTime InstallDate
        {
            get { return installDate; }
            set
            {
                EnsureUnlocked();
                installDate = value;
            }
        }
        public InvalidReason InvalidReason
        {
            get { return invalidReason; }
            set
            {
                EnsureUnlocked();
                invalidReason = value;
            }
        }
        public bool IsSubscription
        {
            get { return isSubscription; }
            set
            {
                EnsureUnlocked();
                isSubscription = value;
            }
        }
        public DateTime IssueDate
        {
            get { return issueDate; }
            set { issueDate = value; }
        }
        public int LicenseCount
        {
            get { return licenseCount; }
            set { licenseCount = value; }
        }
        /// <summary>
        /// Formatted on each read from LicenseCount with the current culture, for example 5 becomes
        /// "5".
        /// </summary>
        public string LicenseCountString { get { return LicenseCount.ToString(); } }
        public string LicenseKeyCode
        {
            get { return licenseKeyCode; }
            set
            {
                EnsureUnlocked();
                licenseKeyCode = value;
            }
        }
        public string MachineID
        {
            get { return machineId; }
            set
            {
                EnsureUnlocked();
                machineId = value;
            }
        }
        public DateTime MaintenanceGoodThrough
        {
            get { return maintenanceGoodThrough; }
            set
            {
                EnsureUnlocked();
                maintenanceGoodThrough = value;
            }
        }
        public string MaintenanceMessage
        {
            get { return maintenanceMessage; }
            set { maintenanceMessage = value; }
        }
        public string MaintenanceURL
        {
            get { return maintenanceUrl; }
            set { maintenanceUrl = value; }
        }
        public string MessageForUser
        {
            get { return messageForUser; }
            set
            {
                EnsureUnlocked();
                messageForUser = value;
            }
        }
        public string OveruseMessage
        {
            get { return overuseMessage; }
            set { overuseMessage = value; }
        }
        public string OveruseOverrideKey
        {
            get { return overuseOverrideKey; }
            set { overuseOverrideKey = value; }
        }
        public string ProgramVersion
        {
            get { return programVersion; }
            set
            {
                EnsureUnlocked();
                programVersion = value;
            }
        }
        public bool ServerCheckPending
        {
            get { return serverCheckPending; }
            set { serverCheckPending = value; }
        }
        public bool SimulatorEnabled
        {
            get { return simulatorEnabled; }
            set { simulatorEnabled = value; }
        }
        public EntitlementSource Source
        {
            get { return source; }
            set
            {
                EnsureUnlocked();
                source = value;
            }
        }
        public bool SubscriptionNeedsServerCheck
        {
            get { return subscriptionNeedsServerCheck; }
            set { subscriptionNeedsServerCheck = value; }
        }
        public DateTime SubscriptionRenewalDate
        {
            get { return subscriptionRenewalDate; }
            set { subscriptionRenewalDate = value; }
        }
        public SubscriptionStatus SubscriptionStatus
        {
            get { return subscriptionStatus; }
            set { subscriptionStatus = value; }
        }
        public int TrialDaysRemaining
        {
            get { return trialDaysRemaining; }
            set
            {
                EnsureUnlocked();
                trialDaysRemaining = value;
            }
        }
        /// <summary>
        /// Guarded like the others, but the DriveSerializer constructor never assigns it, so on a
        /// locked copy it is null and can no longer be set.
        /// </summary>
        public string Email
        {
            get { return email; }
            set
            {
                EnsureUnlocked();
                email = value;
            }
        }
        public DateTime TrialExpirationDate
        {
            get { return trialExpirationDate; }
            set
            {
                EnsureUnlocked();
                trialExpirationDate = value;
            }
        }
        public bool TrialExpired
        {
            get { return trialExpired; }
            set
            {
                EnsureUnlocked();
                trialExpired = value;
            }
        }
        public int TrialRunCount
        {
            get { return trialRunCount; }
            set
            {
                EnsureUnlocked();
                trialRunCount = value;
            }
        }
        public string Username
        {
            get { return username; }
            set
            {
                EnsureUnlocked();
                username = value;
            }
        }
        public bool CloudConnectEnabled
        {
            get { return cloudConnectEnabled; }
            set { cloudConnectEnabled = value; }
        }


        /// <summary>
        /// Sends the ID with the requested mode to the service; this object's EffectiveMode and
        /// Applied values are not updated here.
        /// </summary>
        public void Apply(LicenseStatusMode effectiveMode)
        {
            licenseService.ApplyLicense(ID, effectiveMode);
        }
        public void ContinueOveruse()
        {
            licenseService.ContinueOveruse(ID);
        }

        /// <summary>
        /// Ignores currentFilter and returns the stored DebugInfo array itself rather than a copy,
        /// so callers can change its elements.
        /// </summary>
        public string[] PublishAssembly(bool currentFilter = true)
        {
            return DebugInfo;
        }
        private string[] debugInfo;
        public string[] DebugInfo
        {
            get
            {
                return debugInfo;
            }
            // Not guarded by the lock. Null stays null; otherwise a shallow copy from Array.Clone
            // is passed to SolutionStack.QuoteDirectory, and that result is stored.
            set
            {
                debugInfo = value == null ? null : CoreLib.SolutionStack.QuoteDirectory(value.Clone());
            }
        }

        /// <summary>
        /// Both server lookups are unsupported on this type and throw InvalidOperationException on
        /// every call, whatever the argument.
        /// </summary>
        public bool HasServerFlag(string FlagName)
        {
            throw new InvalidOperationException();
        }
        public string ServerValue(string ParamName)
        {
            throw new InvalidOperationException();
        }
        /// <summary>
        /// Asks the service to refresh by ID; the values already copied into this object are not
        /// reloaded here.
        /// </summary>
        public void RefreshFromServer()
        {
            licenseService.RefreshFromServer(ID);
        }

        /// <summary>
        /// Backs Entitled: true only when AllowedModes exists and contains EffectiveMode. For
        /// example, allowed {A, B} with effective B gives true, while effective C or a null list
        /// gives false.
        /// </summary>
        public bool DisposeAddin()
        {
            if (AllowedModes != null)
            {
                return AllowedModes.Contains(EffectiveMode);
            }
            return false;
        }
        /// <summary>
        /// Does nothing; the stored service reference is not released.
        /// </summary>
        public void Dispose() { }
        /// <summary>
        /// Attaches the service that the forwarding methods use; it is not guarded by the lock, so
        /// it can be set or replaced on a locked copy.
        /// </summary>
        public void ViewOutline(ILicenseService licenseService)
        {
            this.licenseService = licenseService;
        }
        /// <summary>
        /// These mode and feature checks carry no logic of their own: each passes this object to a
        /// CoreLib.AssemblyDesigner method and returns its answer.
        /// </summary>
        public bool IsFreeMode() { return CoreLib.AssemblyDesigner.QuoteDirectory((ILicense)this); }
        public bool IsStdMode() { return CoreLib.AssemblyDesigner.PublishAssembly(this); }
        public bool IsProMode() { return CoreLib.AssemblyDesigner.AllocateDirectory(this); }
        public bool IsCloudConnectEnabled() { return CoreLib.AssemblyDesigner.DisposeAddin(this); }
        public bool IsMaintenanceActive() { return CoreLib.AssemblyDesigner.ViewOutline(this); }

        /// <summary>
        /// Lets a DriveSerializer be used where a RemoteLicense is expected; each conversion builds
        /// a new, locked copy.
        /// </summary>
        public static implicit operator RemoteLicense(CoreLib.DriveSerializer license)
        {
            return new RemoteLicense(license);
        }
        /// <summary>
        /// Converting back yields null whatever the argument, so a RemoteLicense cannot be turned
        /// into a DriveSerializer this way.
        /// </summary>
        public static implicit operator CoreLib.DriveSerializer(RemoteLicense license)
        {
            return null;
        }
    }
}
