/*
 * Keeps one NGraphics Brush in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class PaneAttribute
    {
        internal static NGraphics.Brush currentFilter;
    }
}
