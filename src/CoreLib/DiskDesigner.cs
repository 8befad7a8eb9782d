/*
 * Keeps one WindowToken in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class DiskDesigner
    {
        internal static WindowToken currentFilter;
    }
}
