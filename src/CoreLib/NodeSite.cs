using AngleSharp.Dom.Html;

namespace CoreLib
{
    sealed class NodeSite
    {
        internal static ServerType currentFilter;
    }
}
