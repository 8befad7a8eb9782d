using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that orders two DateTime values.
    /// </summary>
    internal sealed class DriveTree
    {
        internal static bool QuoteDirectory(DateTime currentFilter, DateTime logMap)
        {
            // Strictly later; ticks only, Kind is ignored.
            return currentFilter > logMap;
        }
    }
}
