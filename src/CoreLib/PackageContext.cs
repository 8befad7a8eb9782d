/*
 * Resets the referenced awaiter for a string task to its default value.
 */
namespace CoreLib
{
    internal sealed class PackageContext
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<string> currentFilter)
        {
            currentFilter = default;
        }
    }
}
