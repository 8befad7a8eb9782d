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
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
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
            engine.SetExceptionBundleSystemStates = ControlConverter.SystemStates(engine, program.Licence);
            engine.ChangeAssembly += e => boundary.QuoteDirectory(new Seldevel.ExceptionManagement.ExceptionBundle(e));
            boundary.StrandedServerException += bundle => output.WriteLine(string.Join(" ", bundle.ExceptionMessages));
            var alerts = program.Add(new AlertSystem(store.AlertConfigStorage, engine, program.Licence, server));
            alerts.ContextException += e => output.WriteLine(e.Message);
            var screens = program.Add(new ScreenServer(new FolderRegistryInfo(), server));

            program.licenceProxy = new FunctionInfo(program.Licence.ContractID, client);
            program.Connection = await ServerConnection.Create(client, new ReferenceDesigner(PingServerName, client), program.licenceProxy,
                new IconContext(alerts.ContractID, client), new AssistantLayout(screens.ContractID, client));
            return program;
        }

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
                ["load"] = a => Load(File.ReadAllBytes(a[1]), a.Length > 2 ? a[2] : null),
                ["csv"] = a => { using (var file = File.Create(a[2])) Engine.SaveCsv(a[1], file, a.Length > 3 && a[3] == "wide"); return a[2]; },
                ["workspace"] = a => Workspace(a[1]),
            };
        }

        /// <summary>
        /// Imports a trace file or pcap capture as a new session and returns its collector ID. The
        /// proxy's progress event is named by a hidden string, so progress is read on the server side.
        /// </summary>
        string Load(byte[] file, string sessionID)
        {
            IProgressInfo progress = Server.CreateProgressInfo();
            Engine.DetachPackage(progress.LoaderID).ProgressChanged += p => output.WriteLine($"progress {p.ProgressPercent:0}%");
            string id = Server.LoadPP2(file, progress.LoaderID, -1, true, sessionID, string.Empty).Result;
            return $"{id} {Collector(id).OriginalTarget} samples={Server.GetSampleCountForSession(Collector(id).SessionID)}";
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
