/*
 * Detects a frozen UI thread. A single instance, created by Initialize, runs a background loop
 * that asks the UI to run Ping through the supplied invoker and then waits for it. If Ping has not
 * run within Timeout seconds while the watchdog is still enabled and neither stopped nor
 * suppressed, the error handler receives a UIFrozenException. Shutdown stops the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using Utils;

namespace CoreLib
{
    public class UIFreezeWatchdog
    {
        public static bool Enabled = true;
        public static double Timeout = 60d;
        const double PingInterval = 5d;


        static bool Force = false;
        static bool Done = false;

        /// <summary>
        /// Skips the report for the current round only, because the loop clears the flag after each
        /// round.
        /// </summary>
        public static void SuppressNextCheck() => Force = true;
        
        CancellationTokenSource Stop = new CancellationTokenSource();
        ManualResetEvent Start = new ManualResetEvent(false);
        AutoResetEvent PingOkEvent = new AutoResetEvent(false);

        public static void Initialize(Action<Action> uiInvoker, Action<UIFrozenException> errorHandler)
        {
            if (SingleInstanceLock == null) SingleInstanceLock = new UIFreezeWatchdog(uiInvoker, errorHandler);
        }

        public static void Shutdown() => SingleInstanceLock?.Dispose(true);

        private UIFreezeWatchdog(Action<Action> uiInvoker, Action<UIFrozenException> errorHandler)
        {
            uiErrors = errorHandler;
            uiInvoke = uiInvoker;
            var t = Task.Factory.StartNew(RunMonitor, TaskCreationOptions.LongRunning);
        }

        ~UIFreezeWatchdog() { this.Dispose(true); }

        void RunMonitor()
        {
            StoreLayoutDirectoryTable.QuoteDirectory("Monitor thread started...");
            while (!Stop.IsCancellationRequested)
            {
                if (Enabled)
                {
                    uiInvoke(Ping);
                    // The wait is split into Timeout minus one seconds plus one more, so the total
                    // is Timeout; with 60 that is 59 plus 1.
                    var started = Start.WaitOne(TimeSpan.FromSeconds(Timeout - 1));
                    if (!started) started = Start.WaitOne(TimeSpan.FromSeconds(1));
                    if (!started)
                    {
                        if (!Stop.IsCancellationRequested)
                            if (!Force)
                                if (Enabled) uiErrors(new UIFrozenException());
                    }
                }
                Force = false;
                // Pauses PingInterval seconds between rounds. Only Dispose sets this event, which
                // cuts the pause short.
                PingOkEvent.WaitOne(TimeSpan.FromSeconds(PingInterval));
                // Clearing Start after the pause keeps a Ping that ran late during the pause from
                // counting as the answer to the next round.
                Start.Reset();
            }
        }

        void Dispose(bool disposing)
        {
            // Done is static, so only the first call has any effect. Setting both events makes the
            // monitor's waits return at once so the loop can see the cancellation and exit.
            if (!Done)
            {
                Done = true;
                Stop.Cancel();
                PingOkEvent.Set();
                Start.Set();
            }
        }

        void Ping() => Start.Set();

        static UIFreezeWatchdog SingleInstanceLock;
        Action<UIFrozenException> uiErrors;
        Action<Action> uiInvoke;
    }
}
