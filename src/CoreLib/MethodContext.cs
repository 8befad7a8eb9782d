/*
 * Returns whether two Guids are equal, comparing all 128 bits.
 */
using System;

namespace CoreLib
{
    internal sealed class MethodContext
    {
        internal static bool QuoteDirectory(Guid currentFilter, Guid logMap)
        {
            return currentFilter == logMap;
        }
    }
}
