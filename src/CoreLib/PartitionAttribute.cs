using AngleSharp.Dom.Html;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that tries to view an object as an HTML element.
    /// </summary>
    internal sealed class PartitionAttribute
    {
        internal static AngleSharp.Dom.Html.IHtmlElement QuoteDirectory(object currentFilter)
        {
            // Gives null for non-HTML nodes such as text or comments.
            return currentFilter as AngleSharp.Dom.Html.IHtmlElement;
        }
    }
}
