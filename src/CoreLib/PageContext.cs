/*
 * Holds one QueueEventArgs in an internal static field, at its default value until assigned.
 */
using AngleSharp.Dom.Events;
using AngleSharp.Css.Parser;

namespace CoreLib
{
    sealed class PageContext
    {
        internal static QueueEventArgs currentFilter;
    }
}
