using System;

namespace CoreLib
{
    /// <summary>
    /// Holds the DateTime comparisons the data-point cache and the time ruler use.
    /// </summary>
    internal sealed class ConditionTable
    {
        internal static bool QuoteDirectory(DateTime currentFilter, DateTime logMap)
        {
            // Earlier or equal; ticks only, Kind is ignored.
            return currentFilter <= logMap;
        }

        /// <summary>
        /// True when both values fall on the same calendar day in local time.
        /// </summary>
        public static bool LocalDayEqual(DateTime currentFilter, DateTime logMap)
        {
            return currentFilter.ToLocalTime().Date == logMap.ToLocalTime().Date;
        }
    }
}
