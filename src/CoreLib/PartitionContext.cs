/*
 * Two-member enum: currentFilter is 0 and the default value, and logMap is 1.
 */
namespace CoreLib
{
    public enum PartitionContext
    {
        currentFilter,
        logMap,
    }
}
