/*
 * Resets the referenced configured awaiter for a WindowToken task to its default value, dropping
 * its task.
 */
using System.Runtime.CompilerServices;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class NetworkTable
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<WindowToken>.ConfiguredTaskAwaiter currentFilter)
        {
            currentFilter = default;
        }
    }
}
