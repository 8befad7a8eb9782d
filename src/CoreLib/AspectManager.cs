using AngleSharp.Dom.Html;

namespace CoreLib
{
    sealed class AspectManager
    {
        internal static IHtmlTextAreaElement currentFilter;
    }
}
