/*
 * Allocates a VectorEditor array of the given length, each slot at its default.
 */
using System.Collections.Concurrent;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class PartitionType
    {
        internal static VectorEditor[] QuoteDirectory(int currentFilter)
        {
            return new VectorEditor[currentFilter];
        }
    }
}
