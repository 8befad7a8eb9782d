/*
 * Returns whether the first version is higher, so 2.0 is above 1.9.9.
 */
using System;

namespace CoreLib
{
    internal sealed class OptionsProvider
    {
        internal static bool QuoteDirectory(System.Version currentFilter, System.Version logMap)
        {
            return currentFilter > logMap;
        }
    }
}
