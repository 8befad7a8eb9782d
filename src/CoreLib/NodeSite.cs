/*
 * Keeps one ServerType, a disposable contract declared in this project, in a static field,
 * initially null.
 */
using AngleSharp.Html.Dom;

namespace CoreLib
{
    sealed class NodeSite
    {
        internal static ServerType currentFilter;
    }
}
