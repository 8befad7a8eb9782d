using AngleSharp.Dom.Events;
using AngleSharp.Parser.Css;

namespace CoreLib
{
    sealed class PageContext
    {
        internal static QueueEventArgs currentFilter;
    }
}
