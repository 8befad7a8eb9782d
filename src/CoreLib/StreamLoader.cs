/*
 * Runs as a remotable service that owns the loaded collectors, squads, summaries and hub access,
 * and relays what happens inside them to subscribers through many events. The constructor wires
 * everything together. It takes the session store and the settings, reads the default
 * configuration, and creates the all-targets summary and the hub service. It also starts an
 * AddinLoader that shares a cancellation source and a wake-up event with Dispose, and it
 * subscribes to four store events, so persisted, deleted and to-be-closed sessions and store
 * errors become this class's own events or collector closes. Squads are saved through the store's
 * SquadStorage, with firstSquad holding the running one; starting a squad, or opening a different
 * one, first closes every loaded collector. Summaries live in a locked list beside the fixed
 * all-targets summary, and the calls in the hub region are passed as they are to MagHubService.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MetaUI;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.NetUtil;
using Seldevel.Commands;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace CoreLib
{
    public partial class StreamLoader : Remoting.RemotableService, IPingServer, IDisposable
    {
        public const int currentFilter = 1000;

        public const int logMap = 1000;

        public const int idToken = 500000;

        /// <summary>
        /// Backing field for DefaultConfigurationID. The constructor fills it from the ID of the
        /// configuration that GetServerConfiguration returns when called with no argument, and
        /// GetDefaultConfigID hands it out.
        /// </summary>
        private string defaultConfigurationId;

        public string DefaultConfigurationID
        {
            get { return defaultConfigurationId; }
            private set { defaultConfigurationId = value; }
        }

        /// <summary>
        /// Set in the constructor from that same configuration's Engine.TraceInterval, so it holds
        /// the value the settings had when this instance was built.
        /// </summary>
        private TimeSpan defaultTraceInterval;

        /// <summary>
        /// The minimum interval between traces published.
        /// </summary>
        public TimeSpan DefaultTraceInterval
        {
            get { return defaultTraceInterval; }
            private set { defaultTraceInterval = value; }
        }

        /// <summary>
        /// Session store given to the constructor. The constructor subscribes to four of its
        /// events, all squad calls go through its SquadStorage, and IsPersistenceInitialized tests
        /// whether it is a MenuCollection.
        /// </summary>
        private readonly ServerType serverType;

        /// <summary>
        /// Created in the constructor with this instance as its argument. UseMagHubConfigUrl and
        /// every call in the hub region go through it.
        /// </summary>
        private MagHubService magHubService;

        public MagHubService RegisterForm { get { return magHubService; } }

        private AspectLoader aspectLoader;

        public AspectLoader LoadVector { get { return aspectLoader; } }

        /// <summary>
        /// Summaries made by CreateNewSummary, kept in creation order. Every read or change of this
        /// list locks on the list object itself, and the all-targets summary is held apart in
        /// outlineSerializer rather than in this list.
        /// </summary>
        private List<OutlineSerializer> outlineSerializers;

        /// <summary>
        /// The all-targets summary, built in the constructor with true as its second argument, an
        /// empty name and a fresh GUID as its unique ID. DeleteSummary and DeleteAllSummaries only
        /// work on outlineSerializers, so this summary is only disposed by Dispose.
        /// </summary>
        private OutlineSerializer outlineSerializer;

        /// <summary>
        /// The running squad, or null when none runs. StartNewSquad and OpenSquad set it, and
        /// CloseDownSquad clears it.
        /// </summary>
        private ISquad firstSquad;

        private ISquad secondSquad;

        public IconSettings awj;

        public IconSettings awk;

        /// <summary>
        /// Shared with the AddinLoader through its constructor; Dispose cancels it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Also shared with the AddinLoader. Dispose sets it right after cancelling, so a loader
        /// that waits on this event is released and can see the cancelled token.
        /// </summary>
        private AutoResetEvent resetEvent;

        /// <summary>
        /// Product information taken from PackageSerializer.ProductInfo; GetServerVersion returns
        /// its AboutInfo as text.
        /// </summary>
        private readonly ClientEditor clientEditor;

        /// <summary>
        /// The AddinLoader reaches this through a lambda that reads the property each time it runs,
        /// so a value assigned after construction is still picked up. It must be assigned before
        /// the loader invokes that lambda.
        /// </summary>
        private Func<LicenseStatusMode> effectiveMode;

        /// <summary>
        /// Will be called by MALMS x times, until we return a valid license for the effective mode.
        /// </summary>
        public Func<LicenseStatusMode> EffectiveMode { get { return effectiveMode; } set { effectiveMode = value; } }

        private Func<DriveSerializer> getCurrentLicense;

        /// <summary>
        /// Will be called by MALMS X times, until we return a valid license for the effective mode.
        /// </summary>
        public Func<DriveSerializer> GetCurrentLicense { get { return getCurrentLicense; } set { getCurrentLicense = value; } }

        private readonly bool flag;

        /// <summary>
        /// Handlers of DisconnectImage; QuoteDirectory(ITraceEventArgs) raises them for every trace
        /// argument it receives.
        /// </summary>
        private DeviceStream disconnectImage;

        public event DeviceStream DisconnectImage
        {
            // Adds a handler without taking a lock. It builds the combined list from the value
            // last read and stores it only if the field still holds that value. If another thread
            // changed the field in the meantime, the loop retries from the newer list, so no
            // concurrent add or remove is lost.
            add
            {
                DeviceStream current = disconnectImage;
                DeviceStream original;
                do
                {
                    original = current;
                    // Delegate.Combine returns a plain Delegate, which Context.QuoteDirectory
                    // turns back into a DeviceStream for the typed field.
                    DeviceStream updated = Context.QuoteDirectory(Delegate.Combine(original, value));
                    // CompareExchange returns what the field held before the call, and the loop
                    // stops only when that equals original, which means this thread's list was
                    // stored. The casts to object make the loop test compare references, not
                    // delegate contents.
                    current = Interlocked.CompareExchange(ref disconnectImage, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removes a handler with the same retry loop. Delegate.Remove leaves the list as it
            // was when the handler was never added.
            remove
            {
                DeviceStream current = disconnectImage;
                DeviceStream original;
                do
                {
                    original = current;
                    DeviceStream updated = Context.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref disconnectImage, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SaveMethod. PublishAssembly raises them for every argument, and
        /// QuoteDirectory raises them only for completed traces.
        /// </summary>
        private IconConverter saveMethod;

        /// <summary>
        /// Uses the same lock-free add and remove as DisconnectImage, with
        /// FileFactory.QuoteDirectory turning the combined Delegate back into an IconConverter.
        /// </summary>
        public event IconConverter SaveMethod
        {
            add
            {
                IconConverter current = saveMethod;
                IconConverter original;
                do
                {
                    original = current;
                    IconConverter updated = FileFactory.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref saveMethod, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                IconConverter current = saveMethod;
                IconConverter original;
                do
                {
                    original = current;
                    IconConverter updated = FileFactory.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref saveMethod, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of BatchBuildRegistry, raised by AllocateDirectory with its
        /// INextTraceStartedEventArgs.
        /// </summary>
        private Icon batchBuildRegistry;

        /// <summary>
        /// Uses the same compare-and-swap loop as DisconnectImage; ContextQueue.QuoteDirectory
        /// gives back an Icon.
        /// </summary>
        public event Icon BatchBuildRegistry
        {
            add
            {
                Icon current = batchBuildRegistry;
                Icon original;
                do
                {
                    original = current;
                    Icon updated = ContextQueue.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref batchBuildRegistry, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                Icon current = batchBuildRegistry;
                Icon original;
                do
                {
                    original = current;
                    Icon updated = ContextQueue.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref batchBuildRegistry, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of CollectionStatusEvent, stored by the same compare-and-swap loop through
        /// DatabaseFactory.QuoteDirectory.
        /// </summary>
        private FileLoader collectionStatusEvent;

        public event FileLoader CollectionStatusEvent
        {
            add
            {
                FileLoader current = collectionStatusEvent;
                FileLoader original;
                do
                {
                    original = current;
                    FileLoader updated = DatabaseFactory.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref collectionStatusEvent, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                FileLoader current = collectionStatusEvent;
                FileLoader original;
                do
                {
                    original = current;
                    FileLoader updated = DatabaseFactory.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref collectionStatusEvent, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SettingsChangedEvent, stored by the same loop through
        /// IconDesigner.QuoteDirectory.
        /// </summary>
        private DiskToken settingsChangedEvent;

        public event DiskToken SettingsChangedEvent
        {
            add
            {
                DiskToken current = settingsChangedEvent;
                DiskToken original;
                do
                {
                    original = current;
                    DiskToken updated = IconDesigner.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref settingsChangedEvent, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                DiskToken current = settingsChangedEvent;
                DiskToken original;
                do
                {
                    original = current;
                    DiskToken updated = IconDesigner.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref settingsChangedEvent, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Forwards an exception to ChangeAssembly subscribers. The constructor hooks it to the
        /// store's QuoteDirectory event and also passes it to the AddinLoader constructor. When
        /// there is no subscriber, the exception goes nowhere.
        /// </summary>
        private void UpdateNetwork(Exception exception)
        {
            if (changeAssembly != null)
            {
                changeAssembly(exception);
            }
        }

        /// <summary>
        /// Handlers of ChangeAssembly. They receive exceptions passed to UpdateNetwork and the
        /// exceptions caught in UseMagHubConfigUrl.
        /// </summary>
        private NetworkList changeAssembly;

        public event NetworkList ChangeAssembly
        {
            add
            {
                NetworkList current = changeAssembly;
                NetworkList original;
                do
                {
                    original = current;
                    NetworkList updated = PaneCollection.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref changeAssembly, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                NetworkList current = changeAssembly;
                NetworkList original;
                do
                {
                    original = current;
                    NetworkList updated = PaneCollection.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref changeAssembly, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SearchAssistant, stored by the same loop through MethodStack.QuoteDirectory.
        /// </summary>
        private Action<Exception> searchAssistant;

        public event Action<Exception> SearchAssistant
        {
            add
            {
                Action<Exception> current = searchAssistant;
                Action<Exception> original;
                do
                {
                    original = current;
                    Action<Exception> updated = MethodStack.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref searchAssistant, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                Action<Exception> current = searchAssistant;
                Action<Exception> original;
                do
                {
                    original = current;
                    Action<Exception> updated = MethodStack.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref searchAssistant, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SortAction, raised by ClearDevice; they share the MethodStack.QuoteDirectory
        /// conversion with SearchAssistant.
        /// </summary>
        private Action<Exception> sortAction;

        public event Action<Exception> SortAction
        {
            add
            {
                Action<Exception> current = sortAction;
                Action<Exception> original;
                do
                {
                    original = current;
                    Action<Exception> updated = MethodStack.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref sortAction, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                Action<Exception> current = sortAction;
                Action<Exception> original;
                do
                {
                    original = current;
                    Action<Exception> updated = MethodStack.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref sortAction, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of ToggleDeployment, each given a ComponentConverter; the list is combined
        /// through ImageService.QuoteDirectory.
        /// </summary>
        private Action<ComponentConverter> toggleDeployment;

        public event Action<ComponentConverter> ToggleDeployment
        {
            add
            {
                Action<ComponentConverter> current = toggleDeployment;
                Action<ComponentConverter> original;
                do
                {
                    original = current;
                    Action<ComponentConverter> updated = ImageService.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref toggleDeployment, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                Action<ComponentConverter> current = toggleDeployment;
                Action<ComponentConverter> original;
                do
                {
                    original = current;
                    Action<ComponentConverter> updated = ImageService.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref toggleDeployment, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SessionPersistenceUpdated. PublishEditor raises them when the store reports
        /// a newly persisted or a deleted session.
        /// </summary>
        private DeploymentInvoker sessionPersistenceUpdated;

        public event DeploymentInvoker SessionPersistenceUpdated
        {
            add
            {
                DeploymentInvoker current = sessionPersistenceUpdated;
                DeploymentInvoker original;
                do
                {
                    original = current;
                    DeploymentInvoker updated = StreamScope.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref sessionPersistenceUpdated, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                DeploymentInvoker current = sessionPersistenceUpdated;
                DeploymentInvoker original;
                do
                {
                    original = current;
                    DeploymentInvoker updated = StreamScope.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref sessionPersistenceUpdated, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SquadListUpdated, raised with no arguments after StartNewSquad, RenameSquad,
        /// RenameOtherSquad or DeleteSquad.
        /// </summary>
        private ViewSerializer squadListUpdated;

        public event ViewSerializer SquadListUpdated
        {
            add
            {
                ViewSerializer current = squadListUpdated;
                ViewSerializer original;
                do
                {
                    original = current;
                    ViewSerializer updated = WindowSerializer.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref squadListUpdated, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                ViewSerializer current = squadListUpdated;
                ViewSerializer original;
                do
                {
                    original = current;
                    ViewSerializer updated = WindowSerializer.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref squadListUpdated, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SquadStartedRunning, given the squad that StartNewSquad created or OpenSquad
        /// opened.
        /// </summary>
        private EmulatorTree squadStartedRunning;

        public event EmulatorTree SquadStartedRunning
        {
            add
            {
                EmulatorTree current = squadStartedRunning;
                EmulatorTree original;
                do
                {
                    original = current;
                    EmulatorTree updated = ToolbarStream.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref squadStartedRunning, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                EmulatorTree current = squadStartedRunning;
                EmulatorTree original;
                do
                {
                    original = current;
                    EmulatorTree updated = ToolbarStream.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref squadStartedRunning, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SummaryListUpdated, raised after a summary is created or deleted, and after
        /// all summaries are deleted.
        /// </summary>
        private TemplateLoader summaryListUpdated;

        public event TemplateLoader SummaryListUpdated
        {
            add
            {
                TemplateLoader current = summaryListUpdated;
                TemplateLoader original;
                do
                {
                    original = current;
                    TemplateLoader updated = StubSite.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref summaryListUpdated, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                TemplateLoader current = summaryListUpdated;
                TemplateLoader original;
                do
                {
                    original = current;
                    TemplateLoader updated = StubSite.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref summaryListUpdated, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of MagnetoClientChanged, stored by the same loop through
        /// ContextInvoker.QuoteDirectory.
        /// </summary>
        private ToolbarConverter magnetoClientChanged;

        public event ToolbarConverter MagnetoClientChanged
        {
            add
            {
                ToolbarConverter current = magnetoClientChanged;
                ToolbarConverter original;
                do
                {
                    original = current;
                    ToolbarConverter updated = ContextInvoker.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref magnetoClientChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                ToolbarConverter current = magnetoClientChanged;
                ToolbarConverter original;
                do
                {
                    original = current;
                    ToolbarConverter updated = ContextInvoker.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref magnetoClientChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of MagnetoConnectionChanged, stored through EmulatorAttribute.QuoteDirectory.
        /// </summary>
        private DirectoryCollection magnetoConnectionChanged;

        public event DirectoryCollection MagnetoConnectionChanged
        {
            add
            {
                DirectoryCollection current = magnetoConnectionChanged;
                DirectoryCollection original;
                do
                {
                    original = current;
                    DirectoryCollection updated = EmulatorAttribute.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref magnetoConnectionChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                DirectoryCollection current = magnetoConnectionChanged;
                DirectoryCollection original;
                do
                {
                    original = current;
                    DirectoryCollection updated = EmulatorAttribute.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref magnetoConnectionChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SentinelConnectionChanged, stored through BitmapStream.QuoteDirectory.
        /// </summary>
        private OutlineLayout sentinelConnectionChanged;

        public event OutlineLayout SentinelConnectionChanged
        {
            add
            {
                OutlineLayout current = sentinelConnectionChanged;
                OutlineLayout original;
                do
                {
                    original = current;
                    OutlineLayout updated = BitmapStream.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref sentinelConnectionChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                OutlineLayout current = sentinelConnectionChanged;
                OutlineLayout original;
                do
                {
                    original = current;
                    OutlineLayout updated = BitmapStream.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref sentinelConnectionChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of MagnetoSentinelOnlineStatusChanged, stored through
        /// PartitionManager.QuoteDirectory.
        /// </summary>
        private ActivityDictionary magnetoSentinelOnlineStatusChanged;

        public event ActivityDictionary MagnetoSentinelOnlineStatusChanged
        {
            add
            {
                ActivityDictionary current = magnetoSentinelOnlineStatusChanged;
                ActivityDictionary original;
                do
                {
                    original = current;
                    ActivityDictionary updated = PartitionManager.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref magnetoSentinelOnlineStatusChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                ActivityDictionary current = magnetoSentinelOnlineStatusChanged;
                ActivityDictionary original;
                do
                {
                    original = current;
                    ActivityDictionary updated = PartitionManager.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref magnetoSentinelOnlineStatusChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of MagnetoClientConnectionChanged, stored through Queue.QuoteDirectory.
        /// </summary>
        private ServerManager magnetoClientConnectionChanged;

        public event ServerManager MagnetoClientConnectionChanged
        {
            add
            {
                ServerManager current = magnetoClientConnectionChanged;
                ServerManager original;
                do
                {
                    original = current;
                    ServerManager updated = Queue.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref magnetoClientConnectionChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                ServerManager current = magnetoClientConnectionChanged;
                ServerManager original;
                do
                {
                    original = current;
                    ServerManager updated = Queue.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref magnetoClientConnectionChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SentinelOfflineNotification, stored through OutlineTable.QuoteDirectory.
        /// </summary>
        private Emulator sentinelOfflineNotification;

        public event Emulator SentinelOfflineNotification
        {
            add
            {
                Emulator current = sentinelOfflineNotification;
                Emulator original;
                do
                {
                    original = current;
                    Emulator updated = OutlineTable.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref sentinelOfflineNotification, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                Emulator current = sentinelOfflineNotification;
                Emulator original;
                do
                {
                    original = current;
                    Emulator updated = OutlineTable.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref sentinelOfflineNotification, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of SentinelLndDeviceDataReceived, stored through TemplateSite.QuoteDirectory.
        /// </summary>
        private DriveQueue sentinelLndDeviceDataReceived;

        public event DriveQueue SentinelLndDeviceDataReceived
        {
            add
            {
                DriveQueue current = sentinelLndDeviceDataReceived;
                DriveQueue original;
                do
                {
                    original = current;
                    DriveQueue updated = TemplateSite.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref sentinelLndDeviceDataReceived, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                DriveQueue current = sentinelLndDeviceDataReceived;
                DriveQueue original;
                do
                {
                    original = current;
                    DriveQueue updated = TemplateSite.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref sentinelLndDeviceDataReceived, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of MagHubProtocolConfigured. UseMagHubConfigUrl raises them once the hub
        /// clients have been updated.
        /// </summary>
        private SymbolLayout magHubProtocolConfigured;

        public event SymbolLayout MagHubProtocolConfigured
        {
            add
            {
                SymbolLayout current = magHubProtocolConfigured;
                SymbolLayout original;
                do
                {
                    original = current;
                    SymbolLayout updated = AssemblyProvider.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref magHubProtocolConfigured, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                SymbolLayout current = magHubProtocolConfigured;
                SymbolLayout original;
                do
                {
                    original = current;
                    SymbolLayout updated = AssemblyProvider.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref magHubProtocolConfigured, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Handlers of MagHubMessageNeedsDisplayed, stored through AddinToken.QuoteDirectory.
        /// </summary>
        private MenuItemType magHubMessageNeedsDisplayed;

        public event MenuItemType MagHubMessageNeedsDisplayed
        {
            add
            {
                MenuItemType current = magHubMessageNeedsDisplayed;
                MenuItemType original;
                do
                {
                    original = current;
                    MenuItemType updated = AddinToken.QuoteDirectory(Delegate.Combine(original, value));
                    current = Interlocked.CompareExchange(ref magHubMessageNeedsDisplayed, updated, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                MenuItemType current = magHubMessageNeedsDisplayed;
                MenuItemType original;
                do
                {
                    original = current;
                    MenuItemType updated = AddinToken.QuoteDirectory(Delegate.Remove(original, value));
                    current = Interlocked.CompareExchange(ref magHubMessageNeedsDisplayed, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Settings store passed to the constructor; the same object is also kept in
        /// registerMenuStorage.
        /// </summary>
        private Seldevel.Settings.SettingStorage settingStorage;

        public Seldevel.Settings.SettingStorage SettingStorage
        {
            get { return settingStorage; }
            private set { settingStorage = value; }
        }

        private BuilderToken dnsResolver;

        /// <summary>
        /// Default DNS Resolver for the Shuttle
        /// </summary>
        public BuilderToken DnsResolver
        {
            get { return dnsResolver; }
            set { dnsResolver = value; }
        }

        /// <summary>
        /// Optional callback that CreateSupportTicketExceptionBundle applies to the bundle it
        /// builds before returning it.
        /// </summary>
        private MenuItemFactory setExceptionBundleSystemStates;

        public MenuItemFactory SetExceptionBundleSystemStates
        {
            get { return setExceptionBundleSystemStates; }
            set { setExceptionBundleSystemStates = value; }
        }

        /// <summary>
        /// Raises SortAction. Copying the field to a local first keeps the null check and the call
        /// on the same delegate, even if another thread removes the last handler in between.
        /// </summary>
        private void ClearDevice(Exception exception)
        {
            Action<Exception> handler = sortAction;
            if (handler != null)
            {
                handler(exception);
            }
        }

        /// <summary>
        /// Sends a trace to DisconnectImage subscribers, and when args.TraceComplete is true, then
        /// to SaveMethod subscribers. args must not be null, because TraceComplete is read even
        /// when there are no subscribers.
        /// </summary>
        protected virtual void QuoteDirectory(ITraceEventArgs args)
        {
            if (disconnectImage != null)
            {
                disconnectImage(args);
            }

            if (args.TraceComplete)
            {
                saveMethod?.Invoke(args);
            }
        }

        /// <summary>
        /// Passes the next-trace arguments to BatchBuildRegistry subscribers, if there are any.
        /// </summary>
        protected virtual void AllocateDirectory(INextTraceStartedEventArgs args)
        {
            if (batchBuildRegistry != null)
            {
                batchBuildRegistry(args);
            }
        }

        /// <summary>
        /// Sends args to SaveMethod subscribers whatever TraceComplete holds, unlike
        /// QuoteDirectory.
        /// </summary>
        protected virtual void PublishAssembly(ITraceEventArgs args)
        {
            if (saveMethod != null)
            {
                saveMethod(args);
            }
        }

        /// <summary>
        /// Loaded collectors keyed by string. The AddinLoader gets a new array of these values each
        /// time its lambda runs, and CloseAdHocsSessions, GetCollectorSessionData and
        /// CloseCollectors read this dictionary.
        /// </summary>
        private ConcurrentDictionary<string, ComponentConverter> collectors;

        protected ConcurrentDictionary<string, ComponentConverter> Collectors
        {
            get { return collectors; }
            private set { collectors = value; }
        }

        /// <summary>
        /// Second collector dictionary. BuildSelection returns its values, and CloseCollectors
        /// closes them together with those in Collectors.
        /// </summary>
        private readonly ConcurrentDictionary<string, ComponentConverter> components;

        /// <summary>
        /// Host stat definitions, created in the constructor with true; GetAllHostStatDefs hands
        /// out the result of its DisposeAddin.
        /// </summary>
        readonly ConnectionLayout statDefs;

        public ConnectionLayout StatDefs { get { return statDefs; } }

        private readonly Seldevel.Settings.SettingStorage registerMenuStorage;

        /// <summary>
        /// Recomputed on each read by combining the product's application data folder with the name
        /// SymbolList.QuoteDirectory returns for its numeric argument.
        /// </summary>
        public string ChangePath { get { return Path.Combine(PackageSerializer.ProductInfo.AppDataFolder, SymbolList.QuoteDirectory(67302)); } }

        public Seldevel.Settings.SettingStorage RegisterMenu { get { return registerMenuStorage; } }

        private readonly AddinLoader addinLoader;

        /// <summary>
        /// Factory set by ReplacePlugin; each call replaces the previous factory rather than adding
        /// to it.
        /// </summary>
        private Func<PageTree> pageTreeFactory;

        public void ReplacePlugin(Func<PageTree> factory)
        {
            pageTreeFactory = factory;
        }

        private Dictionary<string, Seldevel.Model.ProgressInfo> progressInfos = new Dictionary<string, Seldevel.Model.ProgressInfo>();

        private Dictionary<string, DirectoryAttribute> directoryAttributes = new Dictionary<string, DirectoryAttribute>();

        private FunctionEditor functionEditor;

        private DirectoryHelper directoryHelper;

        /// <summary>
        /// Collectors queued by AllocateContext. The list is guarded by a lock on itself and paired
        /// with waitEvent.
        /// </summary>
        private List<ComponentConverter> componentList;

        /// <summary>
        /// Auto-reset event set after each queue addition. Each Set releases one waiting thread,
        /// and two Sets with no waiter in between count as a single signal, so a consumer cannot
        /// count on one wake-up for each queued collector.
        /// </summary>
        private AutoResetEvent waitEvent;

        /// <summary>
        /// ConcurrentDictionary.Values builds a point-in-time copy, so collectors added or removed
        /// later do not show up in the returned collection.
        /// </summary>
        public ICollection<ComponentConverter> BuildSelection()
        {
            return components.Values;
        }

        /// <summary>
        /// Stores the URL in the settings, then updates the hub clients, then announces the
        /// configuration with SelfConfiguredMagneto set to selfConfig. A failure at any step skips
        /// the later steps and goes to ChangeAssembly subscribers instead of the caller; with no
        /// subscriber it is lost.
        /// </summary>
        public void UseMagHubConfigUrl(string urlConfig, bool selfConfig)
        {
            try
            {
                SettingStorage.UseMagHubConfigUrl(urlConfig);
                magHubService.UpdateMagHubClients(true);
                magHubProtocolConfigured?.Invoke(new MaghubProtocolConfiguredArgs() { SelfConfiguredMagneto = selfConfig });
            }
            catch (Exception ex)
            {
                changeAssembly?.Invoke(ex);
            }
        }

        /// <summary>
        /// Returns the static BetaExpired flag of the settings type; no state of this instance is
        /// involved.
        /// </summary>
        public bool ClearDomain()
        {
            return Seldevel.Settings.SettingStorage.BetaExpired;
        }

        public ExceptionBundle CreateSupportTicketExceptionBundle()
        {
            var ex = new EmptySupportException();

            try
            {
                throw ex;
            }
            catch
            {
            }

            // The returned bundle wraps a new EmptySupportException. When
            // SetExceptionBundleSystemStates is set, it gets the bundle to fill in before the
            // bundle is returned.
            var exceptionBundle = new ExceptionBundle(new EmptySupportException());

            if (SetExceptionBundleSystemStates != null)
            {
                SetExceptionBundleSystemStates(exceptionBundle);
            }

            return exceptionBundle;
        }

        /// <summary>
        /// Store callback for a newly persisted session, published as a SessionPersistenceUpdated
        /// notification of type NewSessionPersisted.
        /// </summary>
        private void DeleteOptions(string sessionId)
        {
            PublishEditor(sessionId, SessionPersistenceUpdateType.NewSessionPersisted);
        }

        /// <summary>
        /// Store callback for a deleted session, published with the type SessionDeleted.
        /// </summary>
        private void DetachDevice(string sessionId)
        {
            PublishEditor(sessionId, SessionPersistenceUpdateType.SessionDeleted);
        }

        /// <summary>
        /// Store callback with the sessions to close. GeneratePath maps each ID to its loaded
        /// collector, which is closed with false. IDs with no collector are skipped by the
        /// null-conditional call, and an empty list does nothing.
        /// </summary>
        private void UnregisterComponent(List<string> sessionIds)
        {
            foreach (string sessionId in sessionIds)
            {
                GeneratePath(sessionId)?.Close(false);
            }
        }

        /// <summary>
        /// Builds a new SessionPersistenceUpdateArgs for each call. The local copy of the field
        /// keeps the null check and the invocation on the same delegate.
        /// </summary>
        private void PublishEditor(string sessionId, SessionPersistenceUpdateType updateType)
        {
            DeploymentInvoker handler = sessionPersistenceUpdated;
            if (handler != null)
            {
                handler(new SessionPersistenceUpdateArgs()
                {
                    UpdateType = updateType,
                    SessionID = sessionId
                });
            }
        }

        /// <summary>
        /// Reads the database folder from the server settings each time it is called.
        /// </summary>
        public string GetCustomDataFolder()
        {
            return SettingStorage.GetServerSettings().DatabaseFolder;
        }

        /// <summary>
        /// Looks up a server configuration by ID. When the ProjectResolver.QuoteDirectory check on
        /// configID passes, ConnectionAttribute.currentFilter is looked up instead.
        /// </summary>
        public IBaseConfiguration GetConfiguration(string configID)
        {
            if (ProjectResolver.QuoteDirectory(configID, string.Empty))
            {
                configID = ConnectionAttribute.currentFilter;
            }

            var config = SettingStorage.GetServerConfiguration(configID);

            return config;
        }

        public string GetDefaultConfigID()
        {
            return DefaultConfigurationID;
        }

        /// <summary>
        /// Registers the server under name (its proxy ReferenceDesigner is created with the same
        /// name), takes the session store and the settings, reads the defaults as RebuildToolbox
        /// does, builds the all-targets summary and starts the AddinLoader. The store's events
        /// report new and deleted sessions, sessions to close, and errors.
        /// </summary>
        public StreamLoader(Remoting.IServerTransport transport, string name, ServerType serverType, Seldevel.Settings.SettingStorage settingStorage, bool flag)
            : base(transport, name, true)
        {
            this.serverType = serverType;
            this.clientEditor = PackageSerializer.ProductInfo;
            this.flag = flag;
            // The same settings object is stored twice: registerMenuStorage backs RegisterMenu,
            // and SettingStorage serves the rest of the class.
            this.registerMenuStorage = settingStorage;
            SettingStorage = settingStorage;
            statDefs = new ConnectionLayout(true);
            // Both collector dictionaries and the queue exist before the AddinLoader is created
            // below, whose lambda reads Collectors.
            Collectors = new ConcurrentDictionary<string, ComponentConverter>();
            components = new ConcurrentDictionary<string, ComponentConverter>();
            componentList = new List<ComponentConverter>();
            waitEvent = new AutoResetEvent(false);

            // The configuration read here with no ID becomes the default; its ID and trace
            // interval are copied once, at this point.
            var lServerConfiguration = SettingStorage.GetServerConfiguration();
            DefaultConfigurationID = lServerConfiguration.ID;
            DefaultTraceInterval = lServerConfiguration.Engine.TraceInterval;

            aspectLoader = new AspectLoader();
            magHubService = new MagHubService(this);
            outlineSerializers = new List<OutlineSerializer>();
            // The all-targets summary uses the same transport as this server and a GUID unique to
            // this instance.
            outlineSerializer = new OutlineSerializer(this, true, transport, string.Empty, Guid.NewGuid().ToString());

            cancellationTokenSource = new CancellationTokenSource();
            resetEvent = new AutoResetEvent(false);
            // Both lambdas defer their reads. EffectiveMode is fetched each time the first lambda
            // runs, and the second gives the loader a new array of the collectors present at that
            // moment.
            addinLoader = new AddinLoader(cancellationTokenSource, resetEvent, UpdateNetwork, () => EffectiveMode(), () => Collectors.Values.ToArray());

            // The store events are wired last, after every field their handlers use has been set.
            // Errors go to ChangeAssembly, persisted and deleted sessions become
            // SessionPersistenceUpdated, and lists of sessions to close close their collectors.
            serverType.QuoteDirectory += UpdateNetwork;
            serverType.AllocateDirectory += DeleteOptions;
            serverType.PublishAssembly += DetachDevice;
            serverType.DisposeAddin += UnregisterComponent;
        }

        /// <summary>
        /// Stops the AddinLoader, closes every collector and releases the summaries.
        /// </summary>
        public override void Dispose()
        {
            // Cancel comes first and Set second, so a loader woken by the event already finds the
            // token cancelled.
            cancellationTokenSource.Cancel();
            resetEvent.Set();
            // Collectors are closed before any summary is disposed, the all-targets summary goes
            // last, and base.Dispose runs after all of them.
            CloseCollectors();
            foreach (var lSummary in outlineSerializers)
                lSummary.Dispose();
            outlineSerializer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Unlike the events above, handlers here are combined with plain += and -= on
        /// directoryHelper, without the retry loop.
        /// </summary>
        public event DirectoryHelper AggregationProcessStateChanged
        {
            add { directoryHelper += value; }
            remove { directoryHelper -= value; }
        }

        /// <summary>
        /// No aggregation runs yet, which the interface answers with null.
        /// </summary>
        public IProgressInfo GetAggregationProcessInfo()
        {
            return null;
        }

        /// <summary>
        /// The do-nothing store MenuCollection holds no sessions and has no aggregate storage, so
        /// sessions are kept in memory only.
        /// </summary>
        public bool IsPersistenceInitialized()
        {
            // A store of type MenuCollection, or of a type derived from it, gives false; any other
            // store gives true.
            return !(serverType is MenuCollection);
        }

        /// <summary>
        /// Returns the store given to the constructor; it creates nothing new.
        /// </summary>
        private ServerType CreateSessionPersistence()
        {
            return serverType;
        }

        /// <summary>
        /// Same lookup as GetConfiguration, but without its ID substitution.
        /// </summary>
        private ServerConfiguration ConfigurationPath(string configID)
        {
            return SettingStorage.GetServerConfiguration(configID);
        }

        /// <summary>
        /// Queues a loaded collector whose session has no aggregation context yet.
        /// </summary>
        private void AllocateContext(ComponentConverter collector)
        {
            // The add happens under the list's lock and before Set, so any thread that waitEvent
            // releases already finds the collector in the list.
            lock (componentList)
            {
                componentList.Add(collector);
            }
            waitEvent.Set();
        }

        /// <summary>
        /// Sample count of a loaded collector; 0 for an unknown ID.
        /// </summary>
        private long ClearAssistant(string collectorID)
        {
            var lCollector = DeployNode(collectorID);
            // The int Count of the collector's SampleSets is widened to the long result.
            return lCollector == null ? 0 : lCollector.Entities.SampleSets.Count;
        }

        /// <summary>
        /// Ends LoadPP2: a failed read throws its exception, otherwise the collector holding the
        /// file in memory, or else the imported session loaded, gives its collector ID.
        /// </summary>
        private string aax(MimeType mimeType, string sessionID, SerializationException exception)
        {
            // A non-null exception whose Failed is false is ignored, and the ID lookup goes on.
            if (exception != null && exception.Failed)
                throw exception;
            // LoadSession runs only when GetCollectorIDBySessionID returns null for the session.
            return GetCollectorIDBySessionID(sessionID) ?? LoadSession(sessionID);
        }

        /// <summary>
        /// Returns the store's TestDeployment result as it is.
        /// </summary>
        public string[] GetDatabaseIntegrity() => serverType.TestDeployment();

        /// <summary>
        /// Hands the same ID to UnregisterCondition.
        /// </summary>
        public void CloseCollector(string collectorID) => UnregisterCondition(collectorID);

        public void CloseCollectors()
        {
            // ToList takes a fixed snapshot of both dictionaries, so collectors added or removed
            // while closing do not change which ones get Close(true).
            foreach (var lCollector in Collectors.Values.Concat(components.Values).ToList())
                lCollector.Close(true);
        }

        public void CloseAdHocsSessions()
        {
            // Closes, with false, only the collectors in Collectors whose persistence mode is
            // AdHoc; those in components are left alone. The filter is evaluated into a list
            // before any Close runs.
            foreach (var lCollector in Collectors.Values.Where(c => c.GetPersistenceMode() == SessionPersistenceMode.AdHoc).ToList())
                lCollector.Close(false);
        }

        public ICollectorSessionData[] GetCollectorSessionData()
        {
            // Pairs each collector in Collectors with its session; ConcurrentDictionary
            // enumeration gives no defined order.
            return Collectors.Values.Select(c => new CollectorSessionData { CollectorID = c.CollectorID, SessionID = c.SessionID }).ToArray();
        }

        public string GetServerVersion() => clientEditor.AboutInfo.ToString();

        /// <summary>
        /// The definitions are computed synchronously and returned as a task that has already
        /// completed.
        /// </summary>
        public Task<IHostStatDef[]> GetAllHostStatDefs() => Task.FromResult(statDefs.DisposeAddin());

        /// <summary>
        /// Each call creates a new server configuration from the settings and wraps it for the meta
        /// UI.
        /// </summary>
        public MetaSettings GetNewServerConfig() => new MetaSettings(SettingStorage.CreateServerConfiguration());

        /// <summary>
        /// Meta UI of a registered packet generator: its resources' traits and template, and its
        /// default settings as GetServerMetaStuff gives the server's; null for an unknown generator.
        /// </summary>
        public IMetaStuff GetPacketTypeMeta(string genName)
        {
            // Generators are matched on ID against genName, and the first match wins.
            var lInfo = AspectLoader.packetGenInfo.FirstOrDefault(i => i.ID == genName);
            if (lInfo == null)
                return null;
            var lSettings = new MetaSettings();
            // The generator builds its default settings from its own info object, and those
            // settings are loaded into a MetaSettings so they can be serialized below.
            lSettings.Load(lInfo.CreateSettings(lInfo));
            // The cast throws InvalidCastException if GetMetaStuff returns an IMetaStuff that is
            // not a MetaStuff.
            var lMeta = (MetaStuff)SettingStorage.GetMetaStuff(genName);
            // The meta object's Settings are replaced by the serialized defaults, with false
            // passed to Serialize.
            lMeta.Settings = lSettings.Serialize(false);
            return lMeta;
        }

        #region Squads (SquadStorage)

        /// <summary>
        /// Reads every stored squad from the store each time it is called.
        /// </summary>
        public ISquad[] GetAllStoredSquads() => serverType.SquadStorage.QuoteDirectory();

        public ISquad GetRunningSquad() => firstSquad;

        public ISquad StartNewSquad(string description)
        {
            // Any running squad is closed down first, which also closes every loaded collector.
            CloseDownSquad();
            // A new squad gets a random GUID and a UTC creation time, and is marked as running and
            // newly created before it is stored.
            var lSquad = new Squad { Guid = Guid.NewGuid(), CreatedTimestamp = DateTime.UtcNow, Description = description, IsCurrentlyRunning = true, IsNewlyCreated = true };
            serverType.SquadStorage.PublishAssembly(lSquad);
            firstSquad = lSquad;
            // List listeners are told before start listeners.
            squadListUpdated?.Invoke();
            squadStartedRunning?.Invoke(lSquad);
            return lSquad;
        }

        public void RenameSquad(string description)
        {
            // Needs a running squad; when firstSquad is null, this line throws
            // NullReferenceException.
            firstSquad.Description = description;
            serverType.SquadStorage.PublishAssembly(firstSquad);
            squadListUpdated?.Invoke();
        }

        public void RenameOtherSquad(string squadGuid, string description)
        {
            // The squad is looked up by its GUID text, and an unknown GUID leaves lSquad null, so
            // the next line throws. firstSquad is not updated here, even when it refers to the
            // same squad.
            var lSquad = serverType.SquadStorage.BuildCondition(squadGuid);
            lSquad.Description = description;
            serverType.SquadStorage.PublishAssembly(lSquad);
            squadListUpdated?.Invoke();
        }

        /// <summary>
        /// Closes the running squad, then loads the sessions of the chosen one and restarts those
        /// that were running (RunningState 1, as ConnectDevice stores it).
        /// </summary>
        public OpenSquadResult OpenSquad(string squadGuid)
        {
            // For an unknown GUID the result is SquadNotFound, with no other effect. For the
            // running squad's GUID it is AlreadyOpen, and its collectors keep running. Otherwise
            // the current squad is closed down and Success is returned.
            var lSquad = serverType.SquadStorage.BuildCondition(squadGuid);
            if (lSquad == null)
                return new OpenSquadResult { Status = OpenSquadResultStatus.SquadNotFound };
            // Squads are compared by Guid rather than by reference.
            if (firstSquad != null && firstSquad.Guid == lSquad.Guid)
                return new OpenSquadResult { Status = OpenSquadResultStatus.AlreadyOpen };

            CloseDownSquad();
            // The chosen squad is marked as running and saved before its sessions are handled.
            lSquad.IsCurrentlyRunning = true;
            serverType.SquadStorage.PublishAssembly(lSquad);
            firstSquad = lSquad;
            foreach (var lSession in serverType.SquadStorage.DisposeAddin(lSquad.DbID))
            {
                // Sessions for which FormatProject returns null are skipped, and Start is called
                // only for those stored with RunningState 1.
                var lCollector = FormatProject(lSession.SessionID);
                if (lCollector != null && lSession.RunningState == 1)
                    lCollector.Start();
            }
            // Only SquadStartedRunning is raised here, not SquadListUpdated.
            squadStartedRunning?.Invoke(lSquad);
            return new OpenSquadResult { Status = OpenSquadResultStatus.Success };
        }

        public void DeleteSquad(string squadGuid)
        {
            // An unknown GUID deletes nothing, but SquadListUpdated is still raised.
            var lSquad = serverType.SquadStorage.BuildCondition(squadGuid);
            if (lSquad != null)
                serverType.SquadStorage.AllocateDirectory(lSquad.DbID);
            squadListUpdated?.Invoke();
        }

        public void CloseDownSquad()
        {
            // Collectors are closed even when no squad is running, so calling this with no squad
            // is allowed.
            CloseCollectors();
            if (firstSquad != null)
            {
                firstSquad.IsCurrentlyRunning = false;
                // The squad's running flag is cleared and saved before firstSquad is set to null.
                serverType.SquadStorage.PublishAssembly(firstSquad);
            }
            firstSquad = null;
        }

        #endregion

        #region Summaries (OutlineSerializer)

        /// <summary>
        /// Returns the same all-targets summary on every call.
        /// </summary>
        public ISummary GetAllTargetsSummary() => outlineSerializer;

        /// <summary>
        /// Throws an ArgumentException when a summary of that name exists.
        /// </summary>
        public ISummary CreateNewSummary(string description)
        {
            OutlineSerializer lSummary;
            lock (outlineSerializers)
            {
                // The name check and the add share one lock, so two concurrent calls with the same
                // description cannot both succeed. The second one gets an ArgumentException that
                // carries the description as both its message and its parameter name.
                if (outlineSerializers.Any(s => s.Name == description))
                    throw new ArgumentException(description, nameof(description));
                lSummary = new OutlineSerializer(this, false, Transport, description, Guid.NewGuid().ToString());
                outlineSerializers.Add(lSummary);
            }
            // The event is raised after the lock is released, so handlers run outside it.
            summaryListUpdated?.Invoke();
            return lSummary;
        }

        /// <summary>
        /// Names the summary by the first free number.
        /// </summary>
        public ISummary CreateNewSummaryAutoNamed()
        {
            int lNumber;
            lock (outlineSerializers)
            {
                // The count starts at one more than the number of summaries and climbs past names
                // already taken. For example, with summaries named 1, 2 and 5 it tries 4, which is
                // free; with 2 and 3 it tries 3, then 4. The lambda reads lNumber on every Any
                // call, so it always tests the current candidate.
                lNumber = outlineSerializers.Count + 1;
                while (outlineSerializers.Any(s => s.Name == lNumber.ToString()))
                    lNumber++;
            }
            // The lock is released before CreateNewSummary, which repeats the name check under its
            // own lock and throws ArgumentException if a concurrent call took the same number
            // first.
            return CreateNewSummary(lNumber.ToString());
        }

        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            lock (outlineSerializers)
            {
                // The all-targets summary comes first, then the others in creation order. ToList
                // runs inside the lock, so the list is fully read before another thread can change
                // it.
                return new[] { outlineSerializer }.Concat(outlineSerializers).Select(s => (ISummaryDetails)SummaryDetails.FromSummary(s)).ToList();
            }
        }

        public ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            // The all-targets summary is checked first; otherwise FindSummary searches the list,
            // which gives null when nothing matches.
            return outlineSerializer.UniqueID == summaryUniqueID ? outlineSerializer : FindSummary(summaryUniqueID);
        }

        /// <summary>
        /// Searches only the created summaries, never the all-targets one, and returns null when
        /// none has that unique ID.
        /// </summary>
        private OutlineSerializer FindSummary(string summaryUniqueID)
        {
            lock (outlineSerializers)
            {
                return outlineSerializers.FirstOrDefault(s => s.UniqueID == summaryUniqueID);
            }
        }

        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
            // Goes through FindSummary, so the all-targets summary cannot be targeted, and an
            // unknown ID throws NullReferenceException.
            FindSummary(summaryUniqueID).AddHost(collectorID, hostID);
        }

        public void DeleteSummary(string summaryUniqueID)
        {
            // The lookup and the removal take the lock separately. If another call removed the
            // summary in between, List.Remove returns false without an error.
            var lSummary = FindSummary(summaryUniqueID);
            if (lSummary == null)
                return;
            lock (outlineSerializers)
            {
                outlineSerializers.Remove(lSummary);
            }
            // Dispose runs outside the lock, once the summary is no longer in the list.
            lSummary.Dispose();
            summaryListUpdated?.Invoke();
        }

        public void DeleteAllSummaries()
        {
            List<OutlineSerializer> lSummaries;
            lock (outlineSerializers)
            {
                // The list is copied and cleared under the lock, and the summaries are disposed
                // after the lock is released; the all-targets summary is not affected.
                lSummaries = outlineSerializers.ToList();
                outlineSerializers.Clear();
            }
            foreach (var lSummary in lSummaries)
                lSummary.Dispose();
            summaryListUpdated?.Invoke();
        }

        #endregion

        #region Hub (MagHubService)

        /// <summary>
        /// Every member of this region passes its arguments to magHubService and returns that
        /// service's result or task as it is.
        /// </summary>
        public Task<bool> IsMagnetoEnabledAsync() => magHubService.IsMagnetoEnabledAsync();

        public Task<bool> IsSentinelEnabled() => magHubService.IsSentinelEnabled();

        /// <summary>
        /// The four boolean switches and the request GUID are passed on in the same order.
        /// </summary>
        public Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf)
            => magHubService.StartLndOnSentinel(sentinelID, requestGuid, useArp, useSsdp, useSubnetping, useZeroconf);

        public Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid) => magHubService.StopLndOnSentinel(sentinelID, requestGuid);

        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels() => magHubService.GetSentinels();

        public Task<ClientSentinelInfo> CreateSentinel(string sentinelName) => magHubService.CreateSentinel(sentinelName);

        public Task DeleteSentinel(string sentinelUniqueID) => magHubService.DeleteSentinel(sentinelUniqueID);

        public Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID) => magHubService.GetSentinelInfo(hubSentinelID);

        public Task<string> EnableMagnetoFromLicense(string magnetoName) => magHubService.EnableMagnetoFromLicense(magnetoName);

        /// <summary>
        /// Unlike its neighbours, this call returns nothing, so there is no task to await.
        /// </summary>
        public void DisableController() => magHubService.DisableController();

        public Task DisableLocalAgent() => magHubService.DisableLocalAgent();

        public Task<string> GetSentinelConfigLink(string sentinelUniqueId) => magHubService.GetSentinelConfigLink(sentinelUniqueId);

        public Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail) => magHubService.SendSentinelMagicLink(sentinelUniqueID, destinationEmail);

        public Task<string> TestMagnetoConfiguration(string configUrl) => magHubService.TestMagnetoConfiguration(configUrl);

        public Task<string> TestSentinelConfiguration(string configUrl) => magHubService.TestSentinelConfiguration(configUrl);

        public Task<string> GetAutoSentinelConfigLink() => magHubService.GetAutoSentinelConfigLink();

        public Task<string> SendSentinelAutoConfigLink(string destinationEmail) => magHubService.SendSentinelAutoConfigLink(destinationEmail);

        public Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions() => magHubService.GetUnloadedMagnetoSessions();

        #endregion
    }
}
