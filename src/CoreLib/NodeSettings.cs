/*
 * Resets the referenced awaiter for an HttpResponseMessage task to its default, so it refers to no
 * task.
 */
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class NodeSettings
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<System.Net.Http.HttpResponseMessage> currentFilter)
        {
            currentFilter = default;
        }
    }
}
