/*
 * Holds one ConnectionTree in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class DomainEditor
    {
        internal static ConnectionTree currentFilter;
    }
}
