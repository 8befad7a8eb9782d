/*
 * Batch contract that exposes an item count, the running task, the last status text and a
 * cancellation source, and raises progress, message and error events.
 */
using System.Threading;
using System.Threading.Tasks;
using NGraphics;

namespace CoreLib
{
    public interface PcitureEditor
    {
        int Count { get; }
        Task BatchTask { get; }
        string LastStatusMessage { get; }
        event BuilderContext QuoteDirectory;
        /// <summary>
        /// RegistryFactory and PcitureOptions both carry only a message string, so one handler
        /// method fits either event.
        /// </summary>
        event RegistryFactory AllocateDirectory;
        event ConfigSettings PublishAssembly;
        event PcitureOptions DisposeAddin;
        CancellationTokenSource CancelToken { get; }
    }
}
