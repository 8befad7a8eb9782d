/*
 * Returns whether two MagHubConfigUrl values are equal, using the == operator available for that
 * type.
 */
using MagHubShared;

namespace CoreLib
{
    internal sealed class PartitionProvider
    {
        internal static bool QuoteDirectory(MagHubConfigUrl currentFilter, MagHubConfigUrl logMap)
        {
            return currentFilter == logMap;
        }
    }
}
