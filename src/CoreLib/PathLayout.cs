/*
 * Holds one ConnectionLayout in a static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class PathLayout
    {
        internal static ConnectionLayout currentFilter;
    }
}
