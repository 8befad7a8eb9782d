/*
 * Adds a TimeSpan to a DateTime; a result outside DateTime's range throws
 * ArgumentOutOfRangeException.
 */
using System;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class FunctionScope
    {
        internal static DateTime QuoteDirectory(DateTime currentFilter, TimeSpan logMap)
        {
            return currentFilter + logMap;
        }
    }
}
