/*
 * Returns the object as an AngleSharp IHtmlElement, or null if it does not implement that
 * interface.
 */
using AngleSharp.Html.Dom;

namespace CoreLib
{
    internal sealed class PartitionAttribute
    {
        internal static AngleSharp.Html.Dom.IHtmlElement QuoteDirectory(object currentFilter)
        {
            return currentFilter as AngleSharp.Html.Dom.IHtmlElement;
        }
    }
}
