/*
 * Returns the object as an AngleSharp HTML input element, or null if it is not one.
 */
namespace CoreLib
{
    internal sealed class EmulatorLoader
    {
        internal static AngleSharp.Html.Dom.IHtmlInputElement QuoteDirectory(object currentFilter)
        {
            return currentFilter as AngleSharp.Html.Dom.IHtmlInputElement;
        }
    }
}
