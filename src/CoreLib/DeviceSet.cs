using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that orders two TimeSpan values.
    /// </summary>
    internal sealed class DeviceSet
    {
        internal static bool QuoteDirectory(TimeSpan currentFilter, TimeSpan logMap)
        {
            // Strictly shorter; equal spans give false.
            return currentFilter < logMap;
        }
    }
}
