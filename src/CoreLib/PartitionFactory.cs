/*
 * Allocates a uint array of the given length, every element zero.
 */
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class PartitionFactory
    {
        internal static uint[] QuoteDirectory(int currentFilter)
        {
            return new uint[currentFilter];
        }
    }
}
