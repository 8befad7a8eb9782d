/*
 * Returns whether two Version objects hold equal components; two nulls count as equal.
 */
namespace CoreLib
{
    internal sealed class MemoryDesigner
    {
        internal static bool QuoteDirectory(System.Version currentFilter, System.Version logMap)
        {
            return currentFilter == logMap;
        }
    }
}
