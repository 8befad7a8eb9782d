/*
 * Returns whether the first DateTime is at or after the second, comparing ticks and ignoring Kind.
 */
using System;
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class PluginResolver
    {
        internal static bool QuoteDirectory(System.DateTime currentFilter, System.DateTime logMap)
        {
            return currentFilter >= logMap;
        }
    }
}
