/*
 * Returns whether the first DateTimeOffset is the earlier instant, so 10:00+02:00 is before
 * 09:30+00:00.
 */
using System;
using System.Collections.Concurrent;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class PaneInfo
    {
        internal static bool QuoteDirectory(System.DateTimeOffset currentFilter, System.DateTimeOffset logMap)
        {
            return currentFilter < logMap;
        }
    }
}
