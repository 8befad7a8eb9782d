/*
 * Keeps one DriveInvoker in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class EditorCollection
    {
        internal static DriveInvoker currentFilter;
    }
}
