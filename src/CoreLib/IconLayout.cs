/*
 * Subtracts a TimeSpan from a DateTime; going below DateTime.MinValue throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace CoreLib
{
    internal sealed class IconLayout
    {
        internal static DateTime QuoteDirectory(DateTime currentFilter, TimeSpan logMap)
        {
            return currentFilter - logMap;
        }
    }
}
