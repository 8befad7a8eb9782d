/*
 * Returns whether two TimeSpan values have the same number of ticks.
 */
using System;

namespace CoreLib
{
    internal sealed class MenuStack
    {
        internal static bool QuoteDirectory(System.TimeSpan currentFilter, System.TimeSpan logMap)
        {
            return currentFilter == logMap;
        }
    }
}
