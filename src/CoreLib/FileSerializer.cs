/*
 * Returns the object as an AngleSharp HTML text area element, or null when it is null or any other
 * type.
 */
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class FileSerializer
    {
        internal static AngleSharp.Html.Dom.IHtmlTextAreaElement QuoteDirectory(object currentFilter)
        {
            return currentFilter as AngleSharp.Html.Dom.IHtmlTextAreaElement;
        }
    }
}
