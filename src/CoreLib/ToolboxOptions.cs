/*
 * Progress relay for a batch job. It holds a count, the running task, a cancellation source
 * created with the object, and the last status message seen. ViewOutline, BuildCondition and
 * TestDeployment each forward their input to one or two of the four events, so listeners get
 * progress, status text and errors. Raising an event with no subscribers is a no-op.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Model;

namespace CoreLib
{
    public class ToolboxOptions : PcitureEditor
    {
        private int count;
        private Task batchTask;

        /// <summary>
        /// Created with the object and never replaced, because the setter is private and unused.
        /// Callers cancel through this same source.
        /// </summary>
        private CancellationTokenSource cancelToken = new CancellationTokenSource();
        private string lastStatusMessage;

        public ToolboxOptions()
        {
        }

        public int Count
        {
            get { return count; }
            set
            {
                count = value;
            }
        }

        public Task BatchTask
        {
            get { return batchTask; }
            set { batchTask = value; }
        }

        public event BuilderContext QuoteDirectory;

        public event RegistryFactory AllocateDirectory;

        public event ConfigSettings PublishAssembly;

        public event PcitureOptions DisposeAddin;

        public CancellationTokenSource CancelToken
        {
            get { return cancelToken; }
            private set { cancelToken = value; }
        }
        public string LastStatusMessage
        {
            get { return lastStatusMessage; }
            private set { lastStatusMessage = value; }
        }

        /// <summary>
        /// A non-null status message is stored first and then raised as text. The full progress
        /// object is raised afterwards whether or not a message was present. A null progress
        /// argument throws before any event fires.
        /// </summary>
        public void ViewOutline(IProgressChangedEventArgs progress)
        {
            if (progress.StatusMessage != null)
            {
                LastStatusMessage = progress.StatusMessage;
                AllocateDirectory?.Invoke(progress.StatusMessage);
            }

            QuoteDirectory?.Invoke(progress);
        }

        /// <summary>
        /// Raises the text event without updating LastStatusMessage.
        /// </summary>
        public void BuildCondition(string message)
        {
            AllocateDirectory?.Invoke(message);
        }

        public void TestDeployment(string message, Exception exception)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // handler list.
            ConfigSettings handler = PublishAssembly;
            handler?.Invoke(message, exception);
        }
    }
}
