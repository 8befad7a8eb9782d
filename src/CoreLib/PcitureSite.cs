/*
 * Returns whether two DateTime values have the same ticks; Kind is ignored, so equal UTC and Local
 * readings compare equal.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class PcitureSite
    {
        internal static bool QuoteDirectory(System.DateTime currentFilter, System.DateTime logMap)
        {
            return currentFilter == logMap;
        }
    }
}
