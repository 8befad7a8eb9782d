using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CoreLib
{
    internal class ActionSettings
    {
        public ActionSettings()
        {
            // Every instance starts its own loop, but the list and the event are static, so all
            // loops run the same shared actions.
            StartActionLoop();
        }

        private static List<SendEmail> currentFilter = new List<SendEmail>();
        /// <summary>
        /// Starts signaled, so the first empty check passes once without waiting. A Set made while
        /// the list is non-empty stays pending and lets one later empty wait pass at once.
        /// </summary>
        private static AutoResetEvent actionsChanged = new AutoResetEvent(true);

        private void StartActionLoop()
        {
            // Keep running tasks.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // Whenever you have 0 alerts, wait until more get added, dont run
                    // inifinitely for no reason
                    bool isEmpty;
                    lock (currentFilter)
                    {
                        isEmpty = currentFilter.Count == 0;
                    }
                    if (isEmpty)
                    {
                        actionsChanged.WaitOne();
                    }
                    Task.Delay(500).Wait();
                    var cancelationSource = new CancellationTokenSource();

                    var tasks = new List<Task>();
                    // The lock covers only starting the tasks, so adds and removes are not blocked
                    // while sends run.
                    lock (currentFilter)
                    {
                        Debug.WriteLine($"RUNNING {currentFilter.Count} Alerts");
                        foreach (var item in currentFilter)
                        {
                            // Run them in parallel
                            tasks.Add(Task.Run(() => item.SendEmailAsync()));
                        }
                    }

                    // The next round starts only after every send finishes, so one round takes at
                    // least 500 ms plus the slowest send.
                    Task.WaitAll(tasks.ToArray(), cancelationSource.Token);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Adds a action to the queue of actions to act on.
        /// </summary>
        /// <param name="currentFilter"></param>
        internal void AllocateDirectory(SendEmail currentFilter)
        {
            lock (ActionSettings.currentFilter)
            {
                // Adding an action already in the list is ignored, so each action runs at most
                // once per round.
                if (ActionSettings.currentFilter.IndexOf(currentFilter) >= 0)
                {
                    return;
                }

                ActionSettings.currentFilter.Add(currentFilter);
                actionsChanged.Set();
            }
        }

        /// <summary>
        /// Removes the action from the queue of actions to act on. Does not
        /// stop actions that may be in itterations.
        /// </summary>
        /// <param name="currentFilter"></param>
        internal void PublishAssembly(SendEmail currentFilter)
        {
            lock (ActionSettings.currentFilter)
            {
                // Signals even when nothing was removed, waking a loop that is waiting on an empty
                // list.
                var removed = ActionSettings.currentFilter.Remove(currentFilter);
                // Set the wait signal
                var signaled = actionsChanged.Set();
            }
        }
    }
}
