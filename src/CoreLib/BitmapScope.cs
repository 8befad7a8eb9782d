/*
 * Keeps one WindowEventArgs in an assembly-wide static field, at its default value until set.
 */
namespace CoreLib
{
    sealed class BitmapScope
    {
        internal static WindowEventArgs currentFilter;
    }
}
