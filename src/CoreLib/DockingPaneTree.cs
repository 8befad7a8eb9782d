/*
 * Keeps one AngleSharp DOM Event in a static field, null until assigned.
 */
using AngleSharp.Dom.Events;

namespace CoreLib
{
    sealed class DockingPaneTree
    {
        internal static Event currentFilter;
    }
}
