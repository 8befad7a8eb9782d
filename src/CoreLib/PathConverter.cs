/*
 * Allocates a jagged array with the given number of byte-array slots, each null until assigned.
 */
using System.Collections.Concurrent;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class PathConverter
    {
        internal static byte[][] QuoteDirectory(int currentFilter)
        {
            return new byte[currentFilter][];
        }
    }
}
