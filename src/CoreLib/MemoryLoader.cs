/*
 * Resets the referenced awaiter for an IZeroconfHost task to its default value.
 */
using Zeroconf;

namespace CoreLib
{
    internal sealed class MemoryLoader
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<IZeroconfHost> currentFilter)
        {
            currentFilter = default;
        }
    }
}
