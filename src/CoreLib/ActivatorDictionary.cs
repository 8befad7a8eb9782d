using System.Reflection;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that tests two MethodBase references for equality.
    /// </summary>
    internal sealed class ActivatorDictionary
    {
        internal static bool QuoteDirectory(MethodBase currentFilter, MethodBase logMap)
        {
            // Two nulls compare equal.
            return currentFilter == logMap;
        }
    }
}
