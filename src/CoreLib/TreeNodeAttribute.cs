/*
 * Manages licensing for a remotable service: it tracks the current license, keeps a registry of
 * licenses by ID, and holds settings loaded and saved through the BitmapTable manager. Keys are
 * checked locally first, then redeemed with a server through assistantBroker via ClearDevice. When
 * the local check already shows entitlement, the server call gets two seconds before the local
 * result is returned, and a late bundle result is announced through ChangeDomain. ClearDevice
 * spaces out requests and counts consecutive failures, and BuildSelection turns that count into a
 * later retry time. ApplyLicense and ContinueOveruse only work for IDs registered earlier with
 * ReplacePlugin.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Licensing;

namespace CoreLib
{
    public class TreeNodeAttribute : RemotableService, ILicenseService, IDisposable
    {
        /// <summary>
        /// The license returned by GetCurrent and read by ViewOutline; it starts as a fresh
        /// instance stamped with this machine's ID and is replaced by ApplyLicense.
        /// </summary>
        DriveSerializer currentLicense;
        /// <summary>
        /// Loaded lazily from manager by RebuildConfig or ClearAssistant, and written back through
        /// manager.QuoteDirectory after license changes.
        /// </summary>
        PluginTree currentSettings;
        
        /// <summary>
        /// Registry of licenses keyed by ID, filled by ReplacePlugin, where Dictionary.Add throws
        /// on a duplicate ID. SearchAssistant and ApplyLicenseOnRestart read it.
        /// </summary>
        readonly Dictionary<string, DriveSerializer> currentFilter = new Dictionary<string, DriveSerializer>();
        BitmapTable manager;
        /// <summary>
        /// Count of consecutive failed ClearDevice calls; any success resets it to 0. DisposeAddin
        /// reports whether it is above zero, and BuildSelection scales its delay by it.
        /// </summary>
        int statusChangePivot;
        
        /// <summary>
        /// The parameter named currentFilter is the BitmapTable, not the dictionary field.
        /// Scheduler's initializer runs before this body, so the subscription below never sees
        /// null. Wiring LicenseApplied to PublishEditor makes every ApplyLicense also raise
        /// RemoteLicenseApplied.
        /// </summary>
        public TreeNodeAttribute(BitmapTable currentFilter, IServerTransport logMap = null): base(logMap, SymbolList.QuoteDirectory(43704), true)
        {
            Scheduler.QuoteDirectory += UnregisterComponent;
            manager = currentFilter;
            if (currentFilter.DisposeAddin != null)
            {
                foreach (var licenseProvider in currentFilter.DisposeAddin)
                {
                    commandService.TestDeployment(licenseProvider);
                }
            }
            currentLicense = new DriveSerializer(this);
            currentLicense.MachineID = PackageSerializer.ProductInfo.PublishAssembly;
            LicenseApplied += PublishEditor;
        }

        public EmulatorResolver Scheduler { get; private set; } = new EmulatorResolver();

        public event Action<Exception> PublishAssembly;

        public bool DisposeAddin => statusChangePivot > 0;

        public LicenseStatusMode ViewOutline => currentLicense.EffectiveMode;
        
        /// <summary>
        /// Yields commandService only while the whitelist flag is on (the default, switched by
        /// LoadVector); TestDeployment returns it regardless of the flag.
        /// </summary>
        public CommandService BuildCondition => enforceCommandsWhitelist ? commandService : null;

        public CommandService TestDeployment()
        {
            return commandService;
        }

        /// <summary>
        /// Loads once, falling back to an empty PluginTree when manager returns null, so callers
        /// such as ApplyLicense get a non-null settings object.
        /// </summary>
        public PluginTree RebuildConfig
            => currentSettings ?? (currentSettings = manager.AllocateDirectory() ?? new PluginTree());
        
        public event DirectoryType LicenseApplied;
        public event DirectoryType RemoteLicenseApplied;
        
        /// <summary>
        /// Unlike RebuildConfig, this has no fallback; it reads LicenseMode from whatever
        /// manager.AllocateDirectory returns.
        /// </summary>
        public LicenseStatusMode ClearAssistant
        {
            get
            {
                if (currentSettings == null)
                { currentSettings = manager.AllocateDirectory(); }
                return currentSettings.LicenseMode;
            }
        }

        /// <summary>
        /// Applies a newly built license by its ID, which throws unless that ID was registered
        /// first with ReplacePlugin.
        /// </summary>
        void RegisterForm()
        {
            var license = ValidateLicense();
            ApplyLicense(license.ID, license.EffectiveMode);
        }

        public event AssistantToken ChangeDomain;
        private AssistantStack assistantBroker = new AssistantSite();
        readonly CommandService commandService = new CommandService();
        bool enforceCommandsWhitelist = true;


        public void FindConfig(AssistantStack currentFilter)
        {
            assistantBroker = currentFilter;
        }

        public void LoadVector(bool currentFilter)
        {
            enforceCommandsWhitelist = currentFilter;
        }

        /// <summary>
        /// Sets a static on DriveSerializer, so the value is shared by every instance; ClearDevice
        /// passes it when parsing server responses.
        /// </summary>
        public void DisconnectImage(string currentFilter)
        {
            DriveSerializer.currentFilter = currentFilter;
        }

        public void SaveMethod(DirectoryLoader currentFilter)
        {
            commandService.TestDeployment(currentFilter);
        }

        public bool CanApplyLicenseKey(string licenseKey, out LicenseDetails parsedKey, out string error)
        {
            return DriveSerializer.DisconnectImage(licenseKey, out parsedKey, out error);
        }
        
        public ILicense GetCurrent()
        {
            return currentLicense;
        }

        public ILicense BatchBuildRegistry()
        {
            return new RemoteLicense(currentLicense);
        }

        /// <summary>
        /// Reads two query parameters. It throws ArgumentException when either is missing or when
        /// the host check returns true, and it redeems with a null email.
        /// </summary>
        public Task<ILicense> HandlePowerUpUrl(Uri uri)
        {
            NameValueCollection request = ResourceSettings.QuoteDirectory(uri.Query);
            var licenseKey = request[SymbolList.QuoteDirectory(43510)];
            var publishAssembly = request[SymbolList.QuoteDirectory(43517)];

            if (ActivityStream.QuoteDirectory(uri.Host, SymbolList.QuoteDirectory(43526)) || licenseKey == null || publishAssembly == null)
            {
                throw new ArgumentException(SymbolList.QuoteDirectory(43537));
            }

            return ValidateLicenseKey(licenseKey, publishAssembly, null, ConnectionAttribute.currentFilter);
        }
        
        public void ChangeAssembly(LicenseStatusMode currentFilter)
        {
            currentSettings.LicenseMode = currentFilter;
            manager.QuoteDirectory(currentSettings);
        }

        /// <summary>
        /// Throws a general Exception with a formatted message when the ID is not in the registry.
        /// </summary>
        private DriveSerializer SearchAssistant(string currentFilter)
        {
            DriveSerializer clazz;
            if (!this.currentFilter.TryGetValue(currentFilter, out clazz))
            {
                throw new Exception(MemoryResolver.QuoteDirectory(SymbolList.QuoteDirectory(43612), currentFilter));
            }
            return clazz;
        }

        public void ContinueOveruse(string licenseID)
        {
            SearchAssistant(licenseID).ContinueOveruse();
        }
        
        public void RefreshFromServer(string licenseID)
        {
            SearchAssistant(licenseID).RefreshFromServer();
        }

        /// <summary>
        /// NoChange resolves to the mode stored in settings. currentLicense is replaced before the
        /// event fires, so handlers calling GetCurrent see the new license.
        /// </summary>
        public void ApplyLicense(string licenseID, LicenseStatusMode mode)
        {
            var license = SearchAssistant(licenseID);
            if (mode == LicenseStatusMode.NoChange)
            {
                mode = RebuildConfig.LicenseMode;
            }
            license.BuildSelection(mode);
            currentLicense = license;
            manager.QuoteDirectory(currentSettings);
            LicenseApplied?.Invoke(license);
        }

        /// <summary>
        /// Leaves currentLicense unchanged and raises no events; it only hands the mode to the
        /// registered license and saves settings.
        /// </summary>
        public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode)
        {
            if (!currentFilter.TryGetValue(licenseID, out DriveSerializer clazz))
            {
                throw new Exception(MemoryResolver.QuoteDirectory(SymbolList.QuoteDirectory(43612), licenseID));
            }

            clazz.ClearDomain(mode);
            manager.QuoteDirectory(currentSettings);
        }
        
        public ILicense ChangeEffectiveMode(LicenseStatusMode mode)
        {
            currentLicense.Apply(mode);
            return currentLicense;
        }
        
        /// <summary>
        /// The license built here is not added to the registry.
        /// </summary>
        public ILicense ValidateLicense()
        {
            var license = new DriveSerializer(this);
            license.RebuildConfig();
            return license;
        }

        /// <summary>
        /// The caller cannot await this; the result reaches others only through ChangeDomain via
        /// RegisterMenu.
        /// </summary>
        public async void SortAction(string currentFilter, string logMap, string idToken)
        {
            var license = await ValidateLicenseKey(currentFilter, logMap, idToken, ConnectionAttribute.currentFilter).ConfigureAwait(false);
            RegisterMenu(license);
        }
        
        public async Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride)
        {
            ILicense returnLicense = null;

            // A null key becomes an empty string, so the local check below always receives a
            // string.
            licenseKey = licenseKey?.Trim().ToUpper() ?? string.Empty;
            
            //first, check the key locally. If the key is invalid or for the wrong product, immediately return it.
            DriveSerializer license = new DriveSerializer(this);
            license.TestDeployment(licenseKey, username);
            
            // Keys that fail locally for format or product are returned without any server
            // request.
            if (license.InvalidReason == InvalidReason.InvalidKeyString || license.InvalidReason == InvalidReason.WrongProduct)
            {
                returnLicense = license;
            }
            else
            {
                //live check with 2s max
                var redemptionTask = ToggleDeployment(licenseKey, username, email, overuseOverride); //live check
                // Example: a locally entitled key with a server that answers after 3 s returns the
                // local license at 2 s, and UpdateNetwork later raises ChangeDomain only if the
                // answer is a bundle. A key that is not entitled waits for the server with no time
                // limit.
                if (license.Entitled)
                {
                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(2));
                    var firstFinished = await Task.WhenAny(redemptionTask, timeoutTask).ConfigureAwait(false);
                    if (firstFinished == timeoutTask)
                    {
                        UpdateNetwork(redemptionTask);
                        returnLicense = license;
                    }
                }

                if (returnLicense == null)
                {
                    returnLicense = await redemptionTask.ConfigureAwait(false);
                    // A non-bundle server result only contributes its ExceptionBundle to the local
                    // license, which is returned; a bundle result is returned as is.
                    if (returnLicense.Source != EntitlementSource.Bundle)
                    {
                        license.ExceptionBundle = returnLicense.ExceptionBundle;
                        returnLicense = license;
                    }
                }
            }
            return returnLicense;
        }

        /// <summary>
        /// Redemption errors do not propagate: they are recorded on the returned license, and
        /// PublishAssembly is raised only when PaneQueue.QuoteDirectory yields null for the
        /// exception. A null redemption leaves a license carrying only the machine ID.
        /// </summary>
        private async Task<ILicense> ToggleDeployment(string currentFilter, string logMap, string idToken, string lastTimer = null)
        {
            var license = new DriveSerializer(this);
            license.MachineID = PackageSerializer.ProductInfo.PublishAssembly;
            try
            {
                var redemption = await ClearDevice(currentFilter, logMap, idToken, false, lastTimer).ConfigureAwait(false);
                if (redemption != null)
                {
                    license.BuildCondition(redemption, currentFilter, logMap);
                }
            }
            catch (Exception e)
            {
                if (PaneQueue.QuoteDirectory(e) == null)
                {
                    PublishAssembly?.Invoke(e);
                }

                license.SearchAssistant(e);
                
            }

            return license;
        }

        /// <summary>
        /// Awaits a redemption that lost the two-second race and announces it only when it came
        /// from a bundle.
        /// </summary>
        private async void UpdateNetwork(Task<ILicense> currentFilter)
        {
            var license = await currentFilter.ConfigureAwait(false);
            if (license.Source == EntitlementSource.Bundle)
            {
                RegisterMenu(license);
            }
        }

        /// <summary>
        /// A non-empty namesHeader becomes a key of its own with a fixed value. The extra entry is
        /// added only when lastTimer is false. namesHeader is then reused to hold the raw response.
        /// </summary>
        public async Task<DeploymentType> ClearDevice(string currentFilter, string logMap, string idToken, bool lastTimer, string namesHeader = null)
        {
            var context = new Dictionary<string, string>();
            context[SymbolList.QuoteDirectory(41458)] = logMap;
            context[SymbolList.QuoteDirectory(109182)] = currentFilter;
            context[SymbolList.QuoteDirectory(109197)] = PackageSerializer.ProductInfo.PublishAssembly;
            context[SymbolList.QuoteDirectory(76488)] = PackageSerializer.QuoteDirectory.PublishAssembly;
            context[SymbolList.QuoteDirectory(109214)] = MemoryResolver.QuoteDirectory(SymbolList.QuoteDirectory(109221), PackageSerializer.QuoteDirectory.Platform);
            context[SymbolList.QuoteDirectory(42868)] = idToken;
            
            if (!string.IsNullOrEmpty(namesHeader))
            {
                context[namesHeader] = SymbolList.QuoteDirectory(42845);
            }
            
            if(!lastTimer)
            {
                context[SymbolList.QuoteDirectory(109246)] = ConfigEventArgs.QuoteDirectory(PackageSerializer.ProductInfo.QuoteDirectory, SymbolList.QuoteDirectory(109259), PackageSerializer.ProductInfo.AllocateDirectory);
            }

            namesHeader = string.Empty;
            try
            {
                //rate limit the number of attempts
                var elapsed = AssistantTree.QuoteDirectory(DateTime.UtcNow, lastRequestTime);
                if (DeviceSet.QuoteDirectory(elapsed, MinRequestInterval))
                {
                    await Task.Delay(FormProvider.QuoteDirectory(MinRequestInterval, elapsed)).ConfigureAwait(false);
                }
                // The timestamp is taken before the request, so failed attempts also count toward
                // the spacing of the next call.
                lastRequestTime = DateTime.UtcNow;

                namesHeader = await assistantBroker.QuoteDirectory(context).ConfigureAwait(false);
                statusChangePivot = 0;
            }
            catch (Exception e)
            {
                var apiException = NetworkService.QuoteDirectory(e);
                // Each failure raises the counter, waits 10 ms and rethrows wrapped in
                // ProjectEditor, so ToggleDeployment's catch sees the wrapped type.
                statusChangePivot++; //number of consecutive API failures
                await Task.Delay(TimeSpan.FromMilliseconds(10)).ConfigureAwait(false);
                throw new ProjectEditor(apiException);
            }
            return DeploymentType.LoadVector(namesHeader, DriveSerializer.currentFilter, true);
        }
        
        public void ChangePath(DateTime currentFilter, DateTime logMap, DateTime idToken)
        {
            commandService.FindConfig(currentFilter, logMap, idToken);
        }

        public void RegisterMenu(ILicense currentFilter)
        {
            ChangeDomain?.Invoke(currentFilter);
        }
        
        public void ReplacePlugin(DriveSerializer currentFilter)
        {
            this.currentFilter.Add(currentFilter.ID, currentFilter);
        }

        /// <summary>
        /// Example: with 0 failures the candidate is 5 minutes from now, with 3 failures 35
        /// minutes, and at the cap of 100 failures 1005 minutes. It returns that candidate when
        /// SolutionAttribute.QuoteDirectory(input, candidate) holds, and otherwise the input
        /// unchanged.
        /// </summary>
        public DateTime BuildSelection(DateTime currentFilter)
        {
            int add = 5 + Math.Min(statusChangePivot, 100) * 10; //set to a max of 100 in this case
            var upper = DateTime.UtcNow.AddMinutes(add);
            if (!SolutionAttribute.QuoteDirectory(currentFilter, upper))
            {
                return currentFilter;
            }

            return upper;
        }

        public Task<string> ClearDomain(string currentFilter, bool logMap)
        {
            return assistantBroker.AllocateDirectory(currentFilter, logMap);
        }

        public Task DeleteOptions(string currentFilter)
        {
            return assistantBroker.PublishAssembly(currentFilter);
        }
        
        /// <summary>
        /// Shared by all ClearDevice calls on this instance; MinValue means no request has been
        /// made yet.
        /// </summary>
        DateTime lastRequestTime = DateTime.MinValue;

        /// <summary>
        /// Public and writable; ClearDevice reads it on each call to decide whether to wait.
        /// </summary>
        public TimeSpan MinRequestInterval = TimeSpan.FromSeconds(7);

        /// <summary>
        /// Reloads settings only if they were already loaded, and may leave them null if manager
        /// returns null.
        /// </summary>
        public void DetachDevice()
        {
            if (currentSettings != null)
            {
                currentSettings = manager.AllocateDirectory();
            }
        }
        
        /// <summary>
        /// The base class is disposed before the current license.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            currentLicense?.Dispose();
        }

        /// <summary>
        /// Returns the controller's lines for the current license, followed by one formatted line
        /// built from Scheduler.BuildCondition().
        /// </summary>
        public string[] GetDebugInfo(bool incBundleValues = true, bool includeKey = true)
        {
            var debugInfo = new List<string>();

            var licenseController = AssemblyAttribute.QuoteDirectory(GetCurrent());
            debugInfo.AddRange(licenseController.PublishAssembly(true, true));
            debugInfo.Add(string.Format(SymbolList.QuoteDirectory(43677), (object)Scheduler.BuildCondition()));
            return debugInfo.ToArray();
        }

        /// <summary>
        /// Forwards Scheduler errors to PublishAssembly subscribers.
        /// </summary>
        private void UnregisterComponent(Exception currentFilter)
        {
            PublishAssembly?.Invoke(currentFilter);
        }

        /// <summary>
        /// Wired to LicenseApplied in the constructor, so every applied license is also raised as
        /// RemoteLicenseApplied.
        /// </summary>
        private void PublishEditor(ILicense currentFilter)
        {
            RemoteLicenseApplied?.Invoke(currentFilter);
        }
    }
}
