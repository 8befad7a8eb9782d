/*
 * Resets the referenced awaiter for a MemoryStream task to its default value.
 */
using System.IO;

namespace CoreLib
{
    internal sealed class OptionsService
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<System.IO.MemoryStream> currentFilter)
        {
            currentFilter = default;
        }
    }
}
