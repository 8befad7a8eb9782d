using System;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    using Seldevel.Server;

    /// <summary>
    /// The script engine ScriptedAlertAction runs its hooks in.
    /// </summary>
    public class ScriptEngineTests
    {
        [Fact]
        public void InvokesTheScriptsFunctionsWithTheValuesSetAndItsTypes()
        {
            var engine = new ScriptEngine("function OnTrigger(state, changed) { return prefix + state + ':' + changed; }", new[] { typeof(JsonSerializer) });
            engine.SetValue("prefix", "alert ");
            Assert.Equal("alert 2:true", engine.Invoke("OnTrigger", 2, true));

            engine.Execute("function OnTest() { return typeof JsonSerializer.Create; }");
            Assert.Equal("function", engine.Invoke("OnTest"));
        }

        [Fact]
        public void AMissingHookThrows()
        {
            var engine = new ScriptEngine(null, new[] { typeof(JsonSerializer) });
            Assert.ThrowsAny<Exception>(() => engine.Invoke("OnTrigger"));
        }
    }
}

namespace Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using CoreLib;
    using Remoting;
    using Seldevel.Alerts;
    using Seldevel.Alerts.Actions;
    using Seldevel.Alerts.Conditions;
    using Seldevel.Alerts.ResponseActions;
    using Seldevel.Licensing;
    using Seldevel.Model;
    using Seldevel.Model.Impl;
    using Seldevel.Settings;

    /// <summary>
    /// Alerts through AlertSystem as the start joins it, on a trace of 127.0.0.1: the conditions
    /// and actions registered as the start registers them, web and SMTP servers on loopback.
    /// </summary>
    public class AlertTests : EngineTestBase
    {
        public AlertTests() : base("alert") { }

        private readonly List<string> sounds = new List<string>();
        private StreamLoader engine;
        private AlertSystem alerts;
        private MemoryAlertStore store;
        private TreeNodeAttribute licence;
        private string sessionID = "alerts-1";
        private int hostID;

        /// <summary>
        /// A condition that goes through a fixed list of states, one per sample, then stays Off.
        /// </summary>
        public class StatesCondition : AlertCondition
        {
            private static readonly StubScope[] States = { StubScope.idToken, StubScope.idToken, StubScope.logMap, StubScope.logMap, StubScope.idToken };
            public int Samples;
            public override string TypeID => "states";
            public override string TypeName => "States";
            protected override void PerformStart() { }
            protected override void PerformStop() { }
            public override void NewSample(float sample, DateTime timeStamp)
            {
                CurrentConditionState = Samples < States.Length ? States[Samples] : StubScope.logMap;
                Samples++;
            }
        }

        /// <summary>
        /// The alert store in memory: one dictionary of saved configs by ID (IDs assigned as
        /// FormSet's saves assign them) and the alert log.
        /// </summary>
        private class MemoryAlertStore : SolutionFactory
        {
            private readonly Dictionary<int, object> configs = new Dictionary<int, object>();
            private readonly List<AlertLogEntry> log = new List<AlertLogEntry>();
            private int lastID;

            private int Save(int id, object config)
            {
                lock (configs)
                    configs[id = id == 0 ? ++lastID : id] = config;
                return id;
            }

            private void Delete(string id)
            {
                lock (configs)
                    configs.Remove(int.Parse(id));
            }

            public void QuoteDirectory(AlertComponentConfigBundle bundle)
            {
                BuildCondition(bundle.ConditionConfig);
                bundle.ActionConfigs.ForEach(ViewOutline);
                bundle.AlertConfig.ConditionID = bundle.ConditionConfig.ID;
                bundle.AlertConfig.ActionIDs = bundle.ActionConfigs.Select(a => a.ID).ToList();
                DisposeAddin(bundle.AlertConfig);
            }

            public void AllocateDirectory(HostMaskAlertBinding f) => f.ID = Save(f.ID, f);
            public void PublishAssembly(SessionHostAlertBinding f) => f.ID = Save(f.ID, f);
            public void DisposeAddin(AlertConfig f) => f.ID = Save(f.ID, f);
            public void BuildCondition(AlertConditionConfig f) => f.ID = Save(f.ID, f);
            public void ViewOutline(AlertActionConfig f) => f.ID = Save(f.ID, f);
            public void TestDeployment(string id) => Delete(id);
            public void RebuildConfig(string id) => Delete(id);
            public void ChangeDomain(string id) => Delete(id);
            public void RegisterForm(string id) => Delete(id);
            public void ClearAssistant(string id) => Delete(id);
            public AlertConfigCollections FindConfig() => new AlertConfigCollections();
            public object Saved(int id) { lock (configs) return configs.GetValueOrDefault(id); }

            public void LoadVector(AlertLogEntry entry, int max)
            {
                lock (configs)
                {
                    entry.ID = ++lastID;
                    log.Add(entry);
                }
            }

            public IEnumerable<AlertLogEntry> DisconnectImage()
            {
                lock (configs)
                    return log.ToList();
            }
        }

        private void Start(bool trace = true)
        {
            var server = new InProcessServerTransport();
            engine = StartEngine(server, out licence, out _);
            alerts = new AlertSystem(store = new MemoryAlertStore(), engine, licence, server);
            started.Add(alerts);
            alerts.ContextException += e => Console.WriteLine("alert error: " + e.Message);

            alerts.RegisterConditionFactory<LatencySampleCountCondition>("latencycount", "Latency - Number of Samples Over");
            alerts.RegisterConditionFactory<LatencyOverTimeCondition>("latencyovertime", "Latency - Percent Over Window");
            alerts.RegisterConditionFactory<RouteChangedCondition>("routechange", "Route Changed");
            alerts.RegisterConditionFactory<RouteHasIPCondition>("routecontains", "Route Contains IP Address");
            alerts.RegisterConditionFactory<StatesCondition>("states", "States");
            foreach (Func<AlertAction> create in new Func<AlertAction>[] { () => new LogToFile(), () => new WebRestCall(), () => new EmailAlertAction(), () => new ScriptedAlertAction(),
                () => new ModifySummary(), () => new SavePP2Action(), () => new TrayNotification(),
                () => new PlaySound { HandleSoundCallback = file => { lock (sounds) sounds.Add(file); } } })
                alerts.AlertActions.Add(create().TypeID, new AlertActionType { Name = create().TypeName, Constructor = create });

            if (trace)
            {
                engine.CreateNewTrace("127.0.0.1", IPAddress.Loopback, null, null, TimeSpan.FromSeconds(1), sessionID, true);
                var collector = engine.CleanWindow(sessionID);
                WaitFor(() => collector.TargetHost != null && collector.GetHost(collector.TargetHost.HostID) != null);
                hostID = collector.TargetHost.HostID;
            }
        }

        private Alert NewAlert(string actionType, string conditionType, Action<Alert> configure, ConditionStateTrigger trigger = null)
        {
            Alert alert = alerts.CreateNewAlert(actionType, conditionType);
            alert.Name = actionType + " on " + conditionType;
            if (trigger != null)
                alert.Actions[0].StateTrigger = trigger;
            configure(alert);
            alerts.FinishAlert(alert, new[] { new AlertTarget { SessionID = sessionID, HostID = hostID } });
            return alert;
        }

        private List<AlertLogEntry> Log(Alert alert) => alerts.GetAlertLogEntries().Where(e => e.AlertID == alert.AlertID).OrderBy(e => e.ID).ToList();

        /// <summary>
        /// The start joins AlertSystem on the program's store, FormSet: saving a new alert asks it
        /// for the new row's ID through DomainInvoker.QuoteDirectory, whose SQL is a hidden
        /// string; the job ends there. The alert log still reads.
        /// </summary>
        [Fact]
        public void SavingThroughTheStartEndsAtTheHiddenRowIdQuery()
        {
            var program = Seldevel.Program.Start(dataFolder, TextWriter.Null).Result;
            started.Add(program);
            var bundle = new AlertComponentConfigBundle { AlertConfig = new AlertConfig { Name = "hidden" }, ConditionConfig = new LatencySampleCountCondition().GetConfig() };
            var error = Assert.ThrowsAny<Microsoft.Data.Sqlite.SqliteException>(() => program.Connection.AlertSystem.SaveAlertConfigs(new[] { bundle }));
            Assert.Contains(SymbolList.QuoteDirectory(24389), error.Message);
            Assert.Empty(program.Connection.AlertSystem.GetAlertLogEntries());
        }

        [Fact]
        public void LatencyOverNFiresBelowTheRealLatencyAndStaysQuietAbove()
        {
            Start();
            string fires = Path.Combine(dataFolder, "fires.log"), quiet = Path.Combine(dataFolder, "quiet.log");
            Alert firing = NewAlert("log_to_file_alert", "latencycount", a =>
            {
                var c = (LatencySampleCountCondition)a.Condition; c.OverMS = 0; c.SamplesToExamine = 2; c.SamplesOver = 2;
                ((LogToFile)a.Actions[0]).LogFile = fires;
            });
            Alert silent = NewAlert("log_to_file_alert", "latencycount", a =>
            {
                var c = (LatencySampleCountCondition)a.Condition; c.OverMS = 10000; c.SamplesToExamine = 2; c.SamplesOver = 2;
                ((LogToFile)a.Actions[0]).LogFile = quiet;
            });

            WaitFor(() => File.Exists(fires) && File.ReadAllText(fires).Contains("127.0.0.1"));
            var entry = Assert.Single(Log(firing));
            Assert.Equal(ConditionTriggeredState.FailChanged, entry.ConditionState);
            Assert.Equal("File: " + fires, entry.ActionDesc);
            Assert.False(File.Exists(quiet));
            Assert.Empty(Log(silent));
        }

        [Fact]
        public void LatencyOverTimeFiresWhenTheWindowIsOverThreshold()
        {
            Start();
            Alert alert = NewAlert("play_sound_alert", "latencyovertime", a =>
            {
                var c = (LatencyOverTimeCondition)a.Condition; c.OverMS = 0; c.PercentOver = 1; c.SecondsToExamine = 10;
            });
            Alert quiet = NewAlert("play_sound_alert", "latencyovertime", a =>
            {
                var c = (LatencyOverTimeCondition)a.Condition; c.OverMS = 10000; c.PercentOver = 1; c.SecondsToExamine = 10;
            });
            WaitFor(() => Log(alert).Any(e => e.ConditionState == ConditionTriggeredState.FailChanged));
            Assert.Empty(Log(quiet));
            Assert.Equal("Played 'buzzer.mp3'", Log(alert)[0].ActionDesc);
            lock (sounds) Assert.Contains("buzzer.mp3", sounds);
        }

        [Fact]
        public void RouteHasIPFiresFor127001AndTheScriptRunsItsOnTrigger()
        {
            Start();
            var calls = new List<string>();
            alerts.AlertActions["script_alert"].Constructor = () =>
            {
                var action = new ScriptedAlertAction();
                action.Engine.SetValue("report", new Action<string>(s => { lock (calls) calls.Add(s); }));
                action.Engine.Execute("function OnStart() {} function OnStop() {} function OnTrigger(state, changed, args) { report(host.PreferredName + ' ' + state + ' ' + changed); }");
                return action;
            };
            NewAlert("script_alert", "routecontains", a => ((RouteHasIPCondition)a.Condition).UserEnteredIP = "127.0.0.1");
            WaitFor(() => { lock (calls) return calls.Count > 0; });
            Assert.EndsWith(" 2 True", calls[0], StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void RouteChangedKeepsTheFirstRouteAsBaseline()
        {
            Start();
            Alert alert = NewAlert("play_sound_alert", "routechange", a => { });
            Thread.Sleep(4000);
            Assert.DoesNotContain(Log(alert), e => e.ConditionState == ConditionTriggeredState.FailChanged);
        }

        [Fact]
        public void TriggerRulesStartEndEachFailEachPass()
        {
            Start();
            var start = NewAlert("play_sound_alert", "states", a => { }, ConditionStateTrigger.WhenAlertConditionsStart);
            var end = NewAlert("play_sound_alert", "states", a => { }, ConditionStateTrigger.WhenAlertConditionsEnd);
            var fail = NewAlert("play_sound_alert", "states", a => { }, ConditionStateTrigger.EachTimeAlertConditionsFail);
            var pass = NewAlert("play_sound_alert", "states", a => { }, ConditionStateTrigger.EachTimeAlertConditionsPass);
            WaitFor(() => Log(end).Count >= 2 && Log(pass).Count >= 4, 30);

            // A new alert starts passing; the states then go fail, fail, pass, pass, fail, pass, pass...
            Func<Alert, ConditionTriggeredState[]> states = a => Log(a).Select(e => e.ConditionState).ToArray();
            Assert.Equal(new[] { ConditionTriggeredState.FailChanged, ConditionTriggeredState.FailChanged }, states(start));
            Assert.Equal(new[] { ConditionTriggeredState.PassChanged, ConditionTriggeredState.PassChanged }, states(end));
            Assert.Equal(new[] { ConditionTriggeredState.FailChanged, ConditionTriggeredState.Fail, ConditionTriggeredState.FailChanged }, states(fail));
            Assert.Equal(new[] { ConditionTriggeredState.PassChanged, ConditionTriggeredState.Pass, ConditionTriggeredState.PassChanged, ConditionTriggeredState.Pass }, states(pass).Take(4));
        }

        [Fact]
        public void WebCallReachesALocalListenerWithTheAlertsData()
        {
            Start();
            int port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var request = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
                return context.Request.Url + " " + body;
            });
            NewAlert("52231BDA-0166-4C8D-AC4F-9C837B4BEA11", "latencycount", a =>
            {
                var c = (LatencySampleCountCondition)a.Condition; c.OverMS = 0; c.SamplesToExamine = 1; c.SamplesOver = 1;
                var web = (WebRestCall)a.Actions[0]; web.RestAddress = $"http://127.0.0.1:{port}/alert?host={{{{Host.IPAddress}}}}"; web.RestMethod = "POST";
            });
            Assert.True(request.Wait(20000));
            Assert.Contains("host=127.0.0.1", request.Result);
            Assert.Contains("example_only=true", request.Result);
        }

        [Fact]
        public void EmailGoesToALocalSmtpListenerAndABadAddressGivesTheCodesError()
        {
            Start();
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            var message = Task.Run(() => ReceiveOneMail(smtp));
            var email = alerts.EmailSettings;
            email.SmtpServer = "127.0.0.1"; email.ServerPort = ((IPEndPoint)smtp.LocalEndpoint).Port; email.ReturnAddress = "engine@example.test"; email.UseStartTls = false;
            Alert alert = NewAlert("email_alert", "latencycount", a =>
            {
                var c = (LatencySampleCountCondition)a.Condition; c.OverMS = 0; c.SamplesToExamine = 1; c.SamplesOver = 1;
                ((EmailAlertAction)a.Actions[0]).To = "ops@example.test";
            });
            Assert.True(message.Wait(30000));
            Assert.Contains("RCPT TO:<ops@example.test>", message.Result);
            Assert.Contains(alert.Name, message.Result);
            smtp.Stop();

            const string invalid = "One of the email addresses speficied is invalid";
            Alert bad = NewAlert("email_alert", "latencycount", a =>
            {
                var c = (LatencySampleCountCondition)a.Condition; c.OverMS = 0; c.SamplesToExamine = 1; c.SamplesOver = 1;
                ((EmailAlertAction)a.Actions[0]).To = "not an address((";
            });
            WaitFor(() => Log(bad).Any(e => e.ActionDesc.StartsWith(invalid)));
            Assert.StartsWith(invalid, alerts.TestAlert(bad.Actions[0], bad, new AlertTarget { SessionID = sessionID, HostID = hostID }));
        }

        [Fact]
        public void ModifySummaryAddsTheHostAndSavePP2WritesTheTrace()
        {
            Start();
            ISummary summary = engine.CreateNewSummary("alerted");
            string file = Path.Combine(dataFolder, "saved.pp2");
            NewAlert("modify_summary", "latencycount", a =>
            {
                var c = (LatencySampleCountCondition)a.Condition; c.OverMS = 0; c.SamplesToExamine = 1; c.SamplesOver = 1;
                ((ModifySummary)a.Actions[0]).SummaryID = summary.UniqueID;
            });
            NewAlert("save_pp2_alert", "latencycount", a =>
            {
                var c = (LatencySampleCountCondition)a.Condition; c.OverMS = 0; c.SamplesToExamine = 1; c.SamplesOver = 1;
                var save = (SavePP2Action)a.Actions[0]; save.PP2Path = file; save.SecondsToSave = 60;
            });
            WaitFor(() => summary.Hosts.Any(h => h.HostID == hostID));
            WaitFor(() => File.Exists(file) && new FileInfo(file).Length > 0);
        }

        /// <summary>
        /// The tray note is a client-side action: the server only logs it and sends it to the
        /// client through the IconContext proxy's event.
        /// </summary>
        [Fact]
        public void TrayNotificationReachesTheClientProxy()
        {
            Start();
            var proxy = new IconContext("AlertSystem", new InProcessClientTransport((InProcessServerTransport)alerts.Transport));
            started.Add(proxy);
            var fired = new List<IClientAlertActionEventArgs>();
            proxy.ClientAlertActionFired += e => { lock (fired) fired.Add(e); };
            Alert alert = NewAlert("DAA1BAB9-785F-4E71-AA10-87C6AEBF8AB6", "latencycount", a =>
            {
                var c = (LatencySampleCountCondition)a.Condition; c.OverMS = 0; c.SamplesToExamine = 1; c.SamplesOver = 1;
            });
            WaitFor(() => { lock (fired) return fired.Any(); });
            Assert.Equal(alert.AlertID, fired[0].AlertID);
            Assert.False(fired[0].ConditionStatePassed);
            Assert.Contains("ChangeIconRed", fired[0].SerializedAlertAction);
            Assert.StartsWith("Cancelling host stub testing", Log(alert)[0].ActionDesc);
        }

        /// <summary>
        /// Masks through the client proxy; a new host under the mask gets the alert only outside
        /// Free mode (the licence gate of AlertSystem).
        /// </summary>
        [Fact]
        public void MasksAreSavedAndNewHostsUnderThemFollowTheLicenceGate()
        {
            Start(trace: false);
            var proxy = new IconContext("AlertSystem", new InProcessClientTransport((InProcessServerTransport)alerts.Transport));
            started.Add(proxy);
            Alert alert = alerts.CreateNewAlert("play_sound_alert", "routecontains");
            alert.Name = "mask";
            alert.Actions[0].StateTrigger = ConditionStateTrigger.EachTimeAlertConditionsFail;
            ((RouteHasIPCondition)alert.Condition).UserEnteredIP = "127.0.0.1";
            alerts.FinishAlert(alert, null);
            Assert.Equal(1, proxy.GetAlertConfigCount());

            Assert.NotNull(proxy.AddMaskToAlert(alert.AlertID, 0, "not a mask"));
            Assert.Null(proxy.AddMaskToAlert(alert.AlertID, 0, "127.0.0.0/8"));
            Func<HostMaskAlertBinding> mask = () => alerts.GetAlertConfigsWithTargetInfo(new AlertTarget[0]).Single(c => c.Config.ID == alert.AlertID).Masks.Single();
            // The alert runs on no host yet, so changing its mask only replaces the mask, in
            // memory and in the store under the same ID.
            int maskID = mask().ID;
            alerts.UpdateMask(maskID, "127.0.0.0/16");
            Assert.Equal("127.0.0.0/16", mask().IPMask.ToString());
            Assert.Equal("127.0.0.0/16", ((HostMaskAlertBinding)store.Saved(maskID)).IPMask.ToString());

            engine.CreateNewTrace("127.0.0.1", IPAddress.Loopback, null, null, TimeSpan.FromSeconds(1), sessionID, true);
            if (licence.GetCurrent().IsFreeMode())
            {
                Thread.Sleep(5000);
                Assert.Empty(Log(alert));
            }
            else
                WaitFor(() => Log(alert).Any());
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// A minimal SMTP server for one message: returns the commands and the message text.
        /// </summary>
        private static string ReceiveOneMail(TcpListener listener)
        {
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
            var seen = new StringBuilder();
            writer.WriteLine("220 localhost ESMTP");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                seen.AppendLine(line);
                if (line.StartsWith("EHLO")) { writer.WriteLine("250-localhost"); writer.WriteLine("250 8BITMIME"); }
                else if (line.StartsWith("DATA"))
                {
                    writer.WriteLine("354 end with .");
                    while ((line = reader.ReadLine()) != null && line != ".")
                        seen.AppendLine(line);
                    writer.WriteLine("250 queued");
                }
                else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                else writer.WriteLine("250 ok");
            }
            return seen.ToString();
        }
    }
}
