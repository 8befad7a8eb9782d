/*
 * Resets the referenced awaiter for an IPAddress task to its default value, so it no longer holds
 * the task it was given.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    internal sealed class Form
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<System.Net.IPAddress> currentFilter)
        {
            currentFilter = default;
        }
    }
}
