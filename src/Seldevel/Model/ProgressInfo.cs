/*
 * Server-side progress tracker exposed over a remoting transport. Callers report work through
 * UpdateProgress or Check. When a status message is given it is stored, and subscribers of
 * ProgressChanged get a fresh ProgressChangedEventArgs. Cancel trips the shared
 * CancellationTokenSource that workers can watch. Detach disposes the service, and
 * SetCurrentOperationCompleted fires the CurrentOperationsCompleted delegate when one is set.
 */
using System;
using System.Threading;
using CoreLib;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Model
    {
    /// <summary>
    /// ProgressInfoProxy is declared as this type's surrogate.
    /// </summary>
    [HasSurrogateType(typeof(ProgressInfoProxy))]
	public class ProgressInfo : RemotableService, IProgressInfo
		{
            /// <summary>
            /// Readonly and created once, so every worker sees the same token that Cancel trips.
            /// </summary>
            public readonly CancellationTokenSource CancelTokenSource = new CancellationTokenSource();

            // A plain delegate, not an event: StreamLoader raises it itself.
            public Action CurrentOperationsCompleted;

            /// <summary>
            /// Another name for ContractID, which the base service holds.
            /// </summary>
            public string LoaderID
                {
                get
                    {
                    return ContractID;
                    }
                }

            public float TotalOperations
                {
                get;
                set;
                }

            public float CompletedOperations
                {
                get;
                set;
                }

            public string LastStatusMessage
                {
                get;
                private set;
                }

            public event BuilderContext ProgressChanged;

            string IProgressInfo.ContractID
                {
                get
                    {
                    return ContractID;
                    }

                set
                    {
                    ContractID = value;
                    }
                }

            public ProgressInfo(IServerTransport transport)
				: base(transport, SymbolList.QuoteDirectory(50177), false)
				{ }

            public void SetCurrentOperationCompleted()
                {
                CurrentOperationsCompleted?.Invoke();
                }

            public void UpdateProgress(float percentComplete, string statusMessage = null)
                {
                // A null message leaves the previous LastStatusMessage in place.
                if (statusMessage != null)
                    {
                    LastStatusMessage = statusMessage;
                    }

                // With no subscribers it returns before building any event args.
                if (ProgressChanged == null)
                    {
                    return;
                    }

                ProgressChangedEventArgs args = new ProgressChangedEventArgs();

                args.ProgressPercent = percentComplete;
                // The args carry the message as passed, even null, so a subscriber can see null
                // while LastStatusMessage still holds an older text.
                args.StatusMessage = statusMessage;

                ProgressChanged?.Invoke(args);
                }

            public void Cancel()
                {
                CancelTokenSource.Cancel();
    }

            /// <summary>
            /// Progress from the server's own readers; the same as UpdateProgress.
            /// </summary>
            public void Check(float percentComplete, string statusMessage = null)
                {
                UpdateProgress(percentComplete, statusMessage);
                }

            /// <summary>
            /// Takes the object off the transport, so clients can no longer reach it.
            /// </summary>
            public void Detach()
                {
                Dispose();
                }
        }
    }
