/*
 * True when the first version is lower; components compare as numbers, so 1.2 is below 1.10.
 */
namespace CoreLib
{
    internal sealed class EditorStream
    {
        internal static bool QuoteDirectory(System.Version currentFilter, System.Version logMap)
        {
            return currentFilter < logMap;
        }
    }
}
