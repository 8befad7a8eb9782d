/*
 * Resets the referenced awaiter for a ProcessContext task to its default value, so it no longer
 * refers to any task.
 */
namespace CoreLib
{
    #pragma warning disable MA0018
    internal sealed class MemoryFactory
    #pragma warning restore MA0018
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<ProcessContext> currentFilter)
        {
            currentFilter = default;
        }
    }
}
