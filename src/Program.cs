using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreLib;
using MetaUI;
using Remoting;
using ScreenService;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.Alerts.ResponseActions;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Model.Impl;
using Seldevel.Persistence;
using Seldevel.Providers;
using Seldevel.Settings;

namespace Seldevel
{
    /// <summary>
    /// The start: builds the engine, its services and their client in one process on the
    /// in-process transports, then takes one typed command per line until quit.
    /// </summary>
    public class Program : IDisposable
    {
        const string PingServerName = "PingServer";

        readonly List<IDisposable> started = new List<IDisposable>();
        readonly Dictionary<string, Func<string[], object>> commands;
        readonly TextWriter output;
        public StreamLoader Engine;
        public TreeNodeAttribute Licence;
        public ServerConnection Connection;
        FunctionInfo licenceProxy;
        AlertSystem alerts;
        ScreenServer screens;
        PageTree scanner;

        public static async Task Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".latency-engine");
            using (Program program = await Start(dataFolder, Console.Out))
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    program.Run(line);
            }
        }

        Program(TextWriter output)
        {
            this.output = output;
            commands = Commands();
        }

        /// <summary>
        /// Builds what the missing host built: settings, licence, boundary exceptions, the
        /// database, the engine and its services, then the client proxies and their connection.
        /// </summary>
        public static async Task<Program> Start(string dataFolder, TextWriter output)
        {
            Directory.CreateDirectory(dataFolder);
            RemoteHelper.Init(ConstructType.Default);
            AssistantSite.ServerAddress = new Uri("http://127.0.0.1:9/");
            ConfigScope.ReportUrl = "http://127.0.0.1:9/";
            var program = new Program(output);
            var server = new InProcessServerTransport();
            var client = new InProcessClientTransport(server);

            program.Licence = program.Add(new TreeNodeAttribute(new ActivationStore(dataFolder), server));
            var settings = new SettingStorage(dataFolder, ReadResource);
            settings.EnsureDefaultSettingsCreated(program.Licence.GetCurrent().EffectiveMode);
            DialogScope.ActiveStatus = program.Licence.GetCurrent().EffectiveMode.ToString();
            ServerSettings serverSettings = settings.GetServerSettings();
            if (string.IsNullOrEmpty(serverSettings.DatabaseFolder))
            {
                serverSettings.DatabaseFolder = Path.Combine(dataFolder, "db");
                settings.SaveServerSettings(serverSettings);
            }
            var boundary = program.Add(new RegistryEventArgs(server));
            var store = program.Add(new SessionStore(serverSettings.DatabaseFolder));
            StreamLoader engine = program.Engine = program.Add(new StreamLoader(server, PingServerName, store, settings, false));
            engine.EffectiveMode = () => program.Licence.GetCurrent().EffectiveMode;
            engine.DnsResolver = BitmapContext.currentFilter;
            engine.GetCurrentLicense = () => (DriveSerializer)program.Licence.GetCurrent();
            engine.SetExceptionBundleSystemStates = ControlConverter.SystemStates(engine, program.Licence);
            engine.ChangeAssembly += e => boundary.QuoteDirectory(new Seldevel.ExceptionManagement.ExceptionBundle(e));
            boundary.StrandedServerException += bundle => output.WriteLine(string.Join(" ", bundle.ExceptionMessages));
            var alerts = program.alerts = program.Add(new AlertSystem(store.AlertConfigStorage, engine, program.Licence, server));
            alerts.ContextException += e => output.WriteLine(e.Message);
            Register<LatencyOverTimeCondition>(alerts);
            Register<LatencySampleCountCondition>(alerts);
            Register<RouteChangedCondition>(alerts);
            Register<RouteHasIPCondition>(alerts);
            Register<MOSCondition>(alerts);
            foreach (Func<AlertAction> create in new Func<AlertAction>[] { () => new LogToFile(), () => new EmailAlertAction(), () => new WebRestCall(), () => new ScriptedAlertAction(),
                () => new ModifySummary(), () => new SavePP2Action(), () => new PlaySound { HandleSoundCallback = file => output.WriteLine("sound " + file) }, () => new TrayNotification() })
                alerts.AlertActions.Add(create().TypeID, new AlertActionType { Name = create().TypeName, Constructor = create });
            var screens = program.screens = program.Add(new ScreenServer(new FolderRegistryInfo(), server));

            program.licenceProxy = new FunctionInfo(program.Licence.ContractID, client);
            program.Connection = await ServerConnection.Create(client, new ReferenceDesigner(PingServerName, client), program.licenceProxy,
                new IconContext(alerts.ContractID, client), new AssistantLayout(screens.ContractID, client));
            void Tray(IClientAlertActionEventArgs e) => output.WriteLine($"tray: {e.AlertName} host {e.HostID} passed={e.ConditionStatePassed}");
            program.Connection.AlertSystem.ClientAlertActionFired += Tray;
            program.Connection.AlertSystem.ClientAlertActionTested += Tray;
            return program;
        }

        /// <summary>
        /// A condition kind goes under its own type ID and name, the ones its configs carry.
        /// </summary>
        static void Register<T>(AlertSystem alerts) where T : AlertCondition, new() => alerts.RegisterConditionFactory<T>(new T().TypeID, new T().TypeName);

        /// <summary>
        /// Resource files ship in the Resources folder beside the program.
        /// </summary>
        static string ReadResource(string name, bool required)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", name);
            if (File.Exists(path))
                return File.ReadAllText(path);
            if (required)
                throw new FileNotFoundException(name);
            return null;
        }

        T Add<T>(T service) where T : IDisposable
        {
            started.Add(service);
            return service;
        }

        IPingServer Server => Connection.PingServer;

        ComponentConverter Collector(string id)
        {
            return Engine.GetCollectorByID(id) as ComponentConverter ?? throw new ArgumentException("no collector " + id);
        }

        static string Squad(ISquad s) => s == null ? "no squad" : $"{s.Guid} {s.Description}{(s.IsCurrentlyRunning ? " running" : "")}";

        static string Summary(ISummary s) => s == null ? "no summary" : $"{s.UniqueID} {s.Name} hosts={string.Join(",", s.Hosts.Select(h => h.CollectorID + "/" + h.HostID))} config={s.ConfigurationID}";

        /// <summary>
        /// The discovery controller for scans from this machine, made on first use.
        /// </summary>
        PageTree Scanner()
        {
            if (scanner == null)
            {
                scanner = Add(PageTree.CreateLocal());
                scanner.Error += e => output.WriteLine(e.Message);
            }
            return scanner;
        }

        static TimeSpan Seconds(string text) => TimeSpan.FromSeconds(double.Parse(text));

        Dictionary<string, Func<string[], object>> Commands()
        {
            return new Dictionary<string, Func<string[], object>>
            {
                ["trace"] = a => Server.CreateNewTrace(a[1], IPAddress.TryParse(a[1], out IPAddress ip) ? ip : null, null, null,
                    a.Length > 2 ? Seconds(a[2]) : Server.GetDefaultTraceInterval(), null, true),
                ["collectors"] = a => Server.GetCollectorSessionData().Select(c => Collector(c.CollectorID)).Select(c => $"{c.CollectorID} {c.OriginalTarget} {c.GetStatus()}"),
                ["pause"] = a => Collector(a[1]).Pause(),
                ["resume"] = a => Collector(a[1]).Start(),
                ["close"] = a => { Server.CloseCollector(a[1]); return Server.CollectorCount(); },
                ["interval"] = a => { Collector(a[1]).SetTraceInterval(Seconds(a[2])); return Collector(a[1]).GetTraceInterval(); },
                ["config"] = a => { Collector(a[1]).SetConfiguration(a[2]); return Collector(a[1]).GetConfigurationName(); },
                ["status"] = a => Collector(a[1]).GetStatus(),
                ["hosts"] = a => Stats(Collector(a[1]), DateTime.MinValue, DateTime.MaxValue).Select(r => $"{r.Hop} {r.Host.HostID} {r.Host.PreferredName}"),
                ["stats"] = a => Stats(Collector(a[1]), a.Length > 2 ? DateTime.UtcNow - Seconds(a[2]) : DateTime.MinValue, DateTime.MaxValue)
                    .Select(r => $"{r.Hop} {r.Host.PreferredName} avg={r.Average} min={r.Minimum} max={r.Maximum} sent={r.TotalPacketCount} lost={r.LostPacketCount}"),
                ["average"] = a => Collector(a[1]).GetTargetHostAverageLatency(DateTime.MinValue, DateTime.MaxValue),
                ["rename"] = a => { Collector(a[1]).RenameHost(int.Parse(a[2]), a[3]); return Collector(a[1]).GetHost(int.Parse(a[2])).PreferredName; },
                ["comment"] = a => Collector(a[1]).UpdateComment(new CommandInfo { Date = DateTime.UtcNow, Contents = string.Join(" ", a.Skip(2)) }, CommentAction.Add).Contents,
                ["comments"] = a => Collector(a[1]).GetComments().Select(c => $"{c.Date:u} {c.Contents}"),
                ["sessions"] = a => Server.GetAllStoredSessions().Select(s => $"{s.SessionID} {s.OriginalTarget} {s.State} {s.PersistenceMode}"),
                ["open"] = a => Server.LoadSession(a[1]),
                ["delete"] = a => Server.DeleteSession(a[1]) ?? "deleted",
                ["samples"] = a => Server.GetSampleCountForSession(a[1]),
                ["persist"] = a => { Collector(a[1]).SetPersistenceMode(Enum.Parse<SessionPersistenceMode>(a[2], true)).Wait(); return Collector(a[1]).GetPersistenceMode(); },
                ["closeadhoc"] = a => { Server.CloseAdHocsSessions(); return Server.CollectorCount(); },
                ["integrity"] = a => Server.GetDatabaseIntegrity(),
                ["datafolder"] = a => Server.GetCustomDataFolder(),
                ["squad"] = a => Squad(Server.StartNewSquad(string.Join(" ", a.Skip(1)))),
                ["squadrename"] = a => { Server.RenameSquad(string.Join(" ", a.Skip(1))); return Squad(Server.GetRunningSquad()); },
                ["squadrenameother"] = a => { Server.RenameOtherSquad(a[1], string.Join(" ", a.Skip(2))); return "renamed"; },
                ["squadopen"] = a => Server.OpenSquad(a[1]).Status,
                ["squaddelete"] = a => { Server.DeleteSquad(a[1]); return "deleted"; },
                ["squads"] = a => Server.GetAllStoredSquads().Select(Squad),
                ["squadrunning"] = a => Squad(Server.GetRunningSquad()),
                ["squadclose"] = a => { Server.CloseDownSquad(); return "closed"; },
                ["alltargets"] = a => Summary(Server.GetAllTargetsSummary()),
                ["summary"] = a => Summary(Server.CreateNewSummary(string.Join(" ", a.Skip(1)))),
                ["summaryauto"] = a => Summary(Server.CreateNewSummaryAutoNamed()),
                ["summaries"] = a => Server.GetAllSummaryDetails().Cast<SummaryDetails>().Select(d => $"{d.UniqueID} {d.Name} hosts={d.Hosts?.Count} config={d.ConfigurationID}"),
                ["summaryfind"] = a => Summary(Server.FindSummaryByUniqueID(a[1])),
                ["summaryadd"] = a => { Server.AddHostToSummary(a[1], a[2], int.Parse(a[3])); return "added"; },
                ["summaryremove"] = a => { Server.FindSummaryByUniqueID(a[1]).RemoveHost(a[2], int.Parse(a[3])); return Summary(Server.FindSummaryByUniqueID(a[1])); },
                ["summaryremovesession"] = a => { Server.FindSummaryByUniqueID(a[1]).RemoveAllHostsFromSession(a[2]); return Summary(Server.FindSummaryByUniqueID(a[1])); },
                ["summaryrename"] = a => { Server.FindSummaryByUniqueID(a[1]).Name = string.Join(" ", a.Skip(2)); return Summary(Server.FindSummaryByUniqueID(a[1])); },
                ["summaryconfig"] = a => { Server.FindSummaryByUniqueID(a[1]).SetConfigIDAsync(a[2]).Wait(); return Summary(Server.FindSummaryByUniqueID(a[1])); },
                ["summarydelete"] = a => { Server.DeleteSummary(a[1]); return "deleted"; },
                ["summariesdelete"] = a => { Server.DeleteAllSummaries(); return "deleted"; },
                ["scan"] = a => { Scanner().StartScan(); return Scanner().IsRunning ? "scanning" : "not started"; },
                ["scanstop"] = a => { Scanner().StopScan(); return Scanner().IsRunning ? "scanning" : "stopped"; },
                ["devices"] = a => Scanner().GetProgressLog()?.Select(l => l.Replace((char)179, ' ')) ?? new[] { "no scan running" },
                ["statdefs"] = a => Server.GetAllHostStatDefs().Result.Select(d => d.Name),
                ["settings"] = a => Server.GetSettingMetaUI(a.Length > 1 ? a[1] : null).Settings,
                ["set"] = a => SaveSetting(a[1], string.Join(" ", a.Skip(2))),
                ["configs"] = a => Server.GetConfigurations().OfType<BaseConfiguration>().Select(c => $"{c.ID} {c.Name}"),
                ["defaultconfig"] = a => Server.GetDefaultConfigID(),
                ["defaultinterval"] = a => Server.GetDefaultTraceInterval(),
                ["licence"] = a => $"{Connection.License.EffectiveMode} {Connection.License.Source}",
                ["debuginfo"] = a => licenceProxy.GetDebugInfo(false, false),
                ["validate"] = a => licenceProxy.CanApplyLicenseKey(a[1], out LicenseDetails details, out string error) ? "valid" : error,
                ["apply"] = a => { licenceProxy.ApplyLicense(a[1], Enum.Parse<LicenseStatusMode>(a[2], true)); return Connection.License.EffectiveMode; },
                ["mode"] = a => licenceProxy.ChangeEffectiveMode(Enum.Parse<LicenseStatusMode>(a[1], true)).EffectiveMode,
                ["save"] = a => { File.WriteAllBytes(a[2], Server.SavePP2(a[1], default, default, -1, Connection.License).Result); return $"{a[2]} samples={Collector(a[1]).Entities.SampleSets.Count}"; },
                ["load"] = a => Load(File.ReadAllBytes(a[1]), a.Contains("store"), a.Skip(2).FirstOrDefault(w => w != "store")),
                ["csv"] = a => { using (var file = File.Create(a[2])) Engine.SaveCsv(a[1], file, a.Length > 3 && a[3] == "wide"); return a[2]; },
                ["workspace"] = a => Workspace(a[1]),
                ["alerttypes"] = a => alerts.AlertConditions.Values.Select(t => $"condition {t.ID} {t.Name}").Concat(alerts.AlertActions.Select(t => $"action {t.Key} {t.Value.Name}")),
                ["alertsave"] = a => { Connection.AlertSystem.SaveAlertConfigs(new[] { NewAlert(a[1], a[2], a.Length > 3 ? a[3] : alerts.DefaultAlertConditionType).GetComponentConfigBundle() }); return "saved"; },
                ["alerthost"] = a => { Connection.AlertSystem.AddHostToAlert(int.Parse(a[1]), a[2], int.Parse(a[3])); return "added"; },
                ["alertmask"] = a => Connection.AlertSystem.AddMaskToAlert(int.Parse(a[1]), int.Parse(a[2]), a[3]) ?? "added",
                ["alerts"] = a => Connection.AlertSystem.GetAllAlertConfigsForSession(a[1]).Select(c => $"alert {c.AlertID} host {c.HostID}").Append("total alerts " + Connection.AlertSystem.GetAlertConfigCount()),
                ["alertlog"] = a => Connection.AlertSystem.GetAlertLogEntries().Select(e => $"{e.AlertID} {e.ConditionState} {e.ActionDesc}"),
                ["actionname"] = a => alerts.GetAlertActionName(a[1]),
                ["alerttest"] = a => { Alert alert = NewAlert("test", a[1], alerts.DefaultAlertConditionType); return alerts.TestAlert(alert.Actions[0], alert, new AlertTarget { SessionID = Collector(a[2]).SessionID, HostID = int.Parse(a[3]) }) ?? "tested"; },
                ["emailsave"] = a => { var email = new MetaSettings(alerts.EmailSettings); email.GetSetting(a[1]).SetValue(string.Join(" ", a.Skip(2))); alerts.SaveEmailSettings(email); return "saved"; },
                ["emailtest"] = a => alerts.TestEmailSettings(new MetaSettings(alerts.EmailSettings), a[1]) ?? "sent",
                ["page"] = a => screens.GetPage(new NetworkDictionary { Page = a[1], EditableSettings = MetaSettings.Deserialize(Server.GetSettingMetaUI(null).Settings) }).HTML,
                ["resource"] = a => screens.GetStringResource(a[1]),
                ["graph"] = a => Graph(Collector(a[1]), a[2]),
                ["bundle"] = a => { using (var log = new QueueLoader(a[1], p => { })) log.AllocateDirectory(Server.CreateSupportTicketExceptionBundle()); return a[1]; },
                ["throwtest"] = a => { Server.ThrowTextException(); return "thrown"; },
                ["hublink"] = a => { Server.UseMagHubConfigUrl(a[1], false); return "linked"; },
                ["hubtest"] = a => $"{Server.TestMagnetoConfiguration(a[1]).Result} / {Server.TestSentinelConfiguration(a[1]).Result}",
                ["hubstate"] = a => HubState(),
            };
        }

        string HubState()
        {
            IMagnetoConnectionInfo magneto = Server.GetMagnetoConnectionInfo().Result;
            ISentinelConnectionInfo sentinel = Server.GetSentinelConnectionInfo().Result;
            return $"{magneto.ConnectionState} {magneto.LastConnectionErrorMessage} / {sentinel.ConnectionState} {sentinel.LastConnectionErrorMessage}";
        }

        /// <summary>
        /// A new alert of one action and one condition kind, not yet saved.
        /// </summary>
        Alert NewAlert(string name, string actionType, string conditionType)
        {
            Alert alert = alerts.CreateNewAlert(actionType, conditionType);
            alert.Name = name;
            return alert;
        }

        /// <summary>
        /// Draws the collector's route table and time graphs as the client sees them into a PNG.
        /// </summary>
        string Graph(ComponentConverter collector, string path)
        {
            ClientSettings client = Engine.SettingStorage.GetClientSettings();
            var columns = OutlineStack.AllocateDirectory(PrecisionConverter.TARGETCOLUMNS, Licence.GetCurrent().EffectiveMode, ConnectionLayout.StatU);
            columns.StatDefs = new ConnectionLayout(Engine.GetAllHostStatDefs().Result);
            using (var trace = new SymbolAttribute(Engine, Licence, client.GetDefaultConfiguration().DisplaySettings, client.General, columns, (action, timeout) => action()))
            {
                trace.ResolveWindow(collector, false);
                CommandSite.SavePng(trace, path, 900, 160);
            }
            return path;
        }

        /// <summary>
        /// Opens a trace file or pcap capture as a collector held in memory, or imports it as a new
        /// stored session, and returns its collector ID. The proxy's progress event is named by a
        /// hidden string, so progress is read on the server side.
        /// </summary>
        string Load(byte[] file, bool store, string sessionID)
        {
            IProgressInfo progress = Server.CreateProgressInfo();
            Engine.DetachPackage(progress.LoaderID).ProgressChanged += p => output.WriteLine($"progress {p.ProgressPercent:0}%");
            string id = Server.LoadPP2(file, progress.LoaderID, -1, store, sessionID, string.Empty).Result;
            long samples = store ? Server.GetSampleCountForSession(Collector(id).SessionID) : Collector(id).Entities.SampleSets.Count;
            return $"{id} {Collector(id).OriginalTarget} samples={samples}";
        }

        /// <summary>
        /// Imports a workspace (a zip of trace files with its workspace JSON) as a new squad.
        /// </summary>
        object Workspace(string path)
        {
            DriveFactory import = DriveSet.QuoteDirectory(Server, path, true, e => output.WriteLine(e.Message));
            DomainOptions result = import.ImportTask.Value.Result;
            return $"{result.NewSquad.Guid} {result.NewSquad.Description} files={((ToolboxOptions)import.ImportOperation).Count}";
        }

        /// <summary>
        /// Changes one server setting (path as Name.Name) in the settings tree and saves the tree.
        /// </summary>
        object SaveSetting(string path, string value)
        {
            MetaSettings settings = MetaSettings.Deserialize(Server.GetSettingMetaUI(null).Settings);
            settings.Init();
            MetaSetting setting = settings.GetSetting(path) ?? throw new ArgumentException("no setting " + path);
            setting.SetValue(value);
            Server.SaveMetaSettings(settings);
            return "saved";
        }

        /// <summary>
        /// The statistics rows of the collector's route over the range, one per host.
        /// </summary>
        IEnumerable<DockingPaneHelper> Stats(ComponentConverter collector, DateTime start, DateTime end)
        {
            IRouteHostStats stats = collector.GetTraceStats(start, end, Engine.StatDefs.ChangeDomain());
            stats.SetStatDefs(Engine.StatDefs);
            int hop = 0;
            foreach (IRouteHostStat stat in stats.Stats)
            {
                var row = new DockingPaneHelper(++hop);
                row.QuoteDirectory(hop, stat.HostID == collector.TargetHost.HostID, collector.GetHost(stat.HostID));
                row.ViewOutline(stat);
                yield return row;
            }
        }

        /// <summary>
        /// Runs one command line and prints what comes back; a wrong or missing argument is
        /// reported and the program goes on.
        /// </summary>
        public void Run(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            Func<string[], object> command;
            if (!commands.TryGetValue(words[0], out command))
            {
                output.WriteLine("unknown command: " + words[0]);
                return;
            }
            try
            {
                Print(command(words));
            }
            catch (IndexOutOfRangeException)
            {
                output.WriteLine("missing argument: " + words[0]);
            }
            catch (Exception e)
            {
                output.WriteLine((e is AggregateException ? e.InnerException : e).Message);
            }
        }

        void Print(object result)
        {
            if (result is IEnumerable list && !(result is string))
            {
                foreach (object item in list)
                    output.WriteLine(item);
            }
            else
                output.WriteLine(result);
        }

        public void Dispose()
        {
            Connection?.PingServer?.Dispose();
            for (int i = started.Count - 1; i >= 0; i--)
                started[i].Dispose();
        }
    }
}
