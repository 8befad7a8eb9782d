/*
 * Keeps one DockingPaneEventArgs in a static field, at its default value until assigned.
 */
using AngleSharp.Io;
using AngleSharp.Css.Parser;

namespace CoreLib
{
    sealed class FunctionContext
    {
        internal static DockingPaneEventArgs currentFilter;
    }
}
