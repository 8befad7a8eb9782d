/*
 * Discovers a set of servers in the background and connects a collector to each. RebuildConfig()
 * starts the work, and the private async overload turns every server name into a task that may
 * resolve its IP address. It then handles those tasks in the order they finish, creating a
 * collector for each through the device factory. Status, progress, errors and informational
 * messages go out through the four events. BatchTask completes once the loop ends, either because
 * every server was handled or because CancelToken was cancelled. All collectors are started
 * together at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib {
    public class AssistantTable : PcitureEditor {
        private readonly IEnumerable<string> servers;
        private readonly ViewTable deviceFactory;
        private readonly TimeSpan timeout;
        private readonly string serverSetting;
        private readonly long deviceHandle;
        private string lastStatusMessage;
        private Task batchTask;
        private BuilderToken builderToken;
        private CancellationTokenSource cancelToken = new CancellationTokenSource();
        /// <summary>
        /// Backs BatchTask. Only the discovery loop completes it, so it is the task callers should
        /// wait on for the end of a run.
        /// </summary>
        private TaskCompletionSource<object> _batchTcs = new TaskCompletionSource<object>();

        public AssistantTable(
            BuilderToken currentFilter,
            IEnumerable<string> logMap,
            ViewTable idToken,
            TimeSpan lastTimer,
            string namesHeader,
            long variableHandle = 0)
        {
            this.builderToken = currentFilter;
            this.servers = logMap;
            this.deviceFactory = idToken;
            this.timeout = lastTimer;
            this.serverSetting = namesHeader;
            this.deviceHandle = variableHandle;
            // BatchTask is assigned here so it exists before any run starts.
            this.BatchTask = _batchTcs.Task;
        }

        public int Count {
            // Re-enumerates servers on each call. It is the divisor for the progress percentage.
            get { return this.servers.Count(); }
        }

        public string LastStatusMessage {
            get { return lastStatusMessage; }
            private set { lastStatusMessage = value; }
        }

        public Task BatchTask {
            get { return this.batchTask; }
            private set { this.batchTask = value; }
        }

        public CancellationTokenSource CancelToken {
            get { return this.cancelToken; }
            private set { this.cancelToken = value; }
        }

        public event BuilderContext QuoteDirectory;
        public event RegistryFactory AllocateDirectory;
        public event ConfigSettings PublishAssembly;
        public event PcitureOptions DisposeAddin;

        #region Privates ...

        /// <summary>
        /// Sets LastStatusMessage before raising the event, so handlers that read the property see
        /// the new text.
        /// </summary>
        private void BuildCondition(string currentFilter) {
            LastStatusMessage = currentFilter;
            AllocateDirectory?.Invoke(currentFilter);
        }

        /// <summary>
        /// The returned task ends as soon as the async void overload reaches its first incomplete
        /// await, long before discovery is done; await BatchTask for completion.
        /// </summary>
        public Task RebuildConfig() {
            return Task.Factory.StartNew(ChangeDomain);
        }

        private async void RebuildConfig(IEnumerable<string> serverNames) {
            var connectTask = new List<ICollector>();
            // Find out what the IP address is for each server.

            // Build a list of tasks...
            using (var solutionBuilder = new Utils.SolutionEditorDirectoryTable("Discovering servers", 40 /* progress increments */, default(TimeSpan)))
            {
                // If SolutionSerializerDirectoryTable.QuoteDirectory returns false for the
                // server's current IPAddress, the server is passed on unchanged in an already
                // completed task. Otherwise the lookup lambda goes to
                // solutionBuilder.DisposeAddin, which supplies the task.
                var solutionTasks = serverNames.Select(name =>
                {
                    var server = ConditionSettings.BuildCondition(name);

                    if (!Utils.SolutionSerializerDirectoryTable.QuoteDirectory(server.IPAddress))
                        return Task.FromResult(server);
                    return solutionBuilder.DisposeAddin(() =>
                    {
                        this.BuildCondition($"Resolving IP address for {server.Hostname}");
                        // With a nonzero device handle no DNS lookup is done, and the server is
                        // later passed to RegisterDevice.
                        if (this.deviceHandle != 0) return server;
                        try
                        {
                            IPAddress ipAddress = PackageAttribute.PublishAssembly(this.builderToken, server);
                            server.IPAddress = ipAddress;
                            return server;
                        }
                        catch (Exception ex)
                        {
                            // Adds the hostname to a lookup failure. The exception comes back out
                            // when the loop awaits this task and is reported through
                            // PublishAssembly, so other servers continue.
                            throw new AssistantTable.SelectionSettings(
                                message: $"Error resolving DNS for server {server.Hostname}: " + ex.Message, ex: ex
                            );
                        }
                    });
                }).ToList(); // Force creation immediately! We need IP addresses to set up tasks.

                var processed = 0;
                // Each pass removes exactly one finished task, so the loop runs once per server
                // unless it is cancelled.
                while (solutionTasks.Count > 0) {
                    // Do we have to bail out early?
                    if (this.CancelToken.IsCancellationRequested) {
                        // Cancellation is checked only between tasks. Unfinished tasks are
                        // abandoned, but collectors gathered so far are still started below.
                        this.DisposeAddin?.Invoke("Cancelling find servers."); // informational message
                        break;
                    }

                    // Find the first completed task...
                    var solutionTasksExist = solutionTasks.ToArray();
                    // Blocks until one task finishes. The index is valid for solutionTasks because
                    // the array copy was taken from it just before.
                    var index = Task.WaitAny(solutionTasksExist);
                    var discoveryTask = solutionTasks[index];
                    solutionTasks.RemoveAt(index);
                    try
                    {
                        // Rethrows the task's exception, including the wrapped lookup error, into
                        // the catch below.
                        var discovery = await discoveryTask; // We know it's done.
                        if (this.deviceHandle != 0)
                        {
                            var collector = await this.deviceFactory.RegisterDevice(discovery.AllocateDirectory, this.serverSetting, this.timeout, this.deviceHandle);
                            connectTask.Add(collector);
                            this.BuildCondition($"Discovered {discovery.Hostname} at {collector.TargetHost.IPAddress}");
                        }
                        else
                        {
                            var collector = await this.deviceFactory.FormatProject(discovery.AllocateDirectory, discovery.Hostname, discovery.IPAddress, this.serverSetting, this.timeout, true);
                            connectTask.Add(collector);
                            this.BuildCondition($"Discovered {discovery.Hostname} at {collector.TargetHost.IPAddress}");
                        }
                    }
                    catch (Exception ex)
                    {
                        this.PublishAssembly?.Invoke("Error on find server: " + ex.Message, ex);
                    }
                    processed++;
                    // For example, with 4 servers the third pass gives 3 / 4 * 100 = 75. A
                    // cancelled run stops below 100.
                    var pc = (float)processed / (float)this.Count * 100f;
                    this.QuoteDirectory?.Invoke(new ProgressChangedEventArgs() { ProgressPercent = pc });
                }

                // Reached on both completion and cancellation; a later run on the same instance
                // leaves the already completed BatchTask as it is.
                this._batchTcs.TrySetResult(null); // since we don't return a result, we call with (object)null;
                solutionTasks = null;
            }

            this.DisposeAddin?.Invoke("Find servers complete.");

            // Collectors start only after discovery has ended, never as each one is found.
            foreach (var connector in connectTask)
                connector.Start();
        }

        /// <summary>
        /// Adapts the parameterless StartNew delegate to the overload, passing the configured
        /// servers.
        /// </summary>
        private void ChangeDomain() {
            RebuildConfig(servers);
        }

        class SelectionSettings : Exception
        { 
            public SelectionSettings(string message, Exception ex) : base(message, ex) { }
        }

        #endregion
    }
}
