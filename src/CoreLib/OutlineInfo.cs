/*
 * Resets the referenced awaiter for a bool array task to its default value.
 */
namespace CoreLib
{
    internal sealed class OutlineInfo
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<bool[]> currentFilter)
        {
            currentFilter = default;
        }
    }
}
