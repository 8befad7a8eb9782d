/*
 * Keeps one AngleSharp IHtmlTextAreaElement in a static field shared across the assembly,
 * initially null.
 */
using AngleSharp.Html.Dom;

namespace CoreLib
{
    sealed class AspectManager
    {
        internal static IHtmlTextAreaElement currentFilter;
    }
}
