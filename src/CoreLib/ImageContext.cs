/*
 * Keeps one ConnectionType in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class ImageContext
    {
        internal static ConnectionType currentFilter;
    }
}
