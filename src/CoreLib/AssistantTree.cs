using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that subtracts one DateTime from another.
    /// </summary>
    internal sealed class AssistantTree
    {
        internal static TimeSpan QuoteDirectory(DateTime currentFilter, DateTime logMap)
        {
            // Ticks only; the Kind of either value is ignored.
            return currentFilter - logMap;
        }
    }
}
