/*
 * Casts an object to IHtmlInputElement; null stays null, and other types throw
 * InvalidCastException.
 */
namespace CoreLib
{
	using AngleSharp.Html.Dom;

	internal sealed class XmlFileTree
	{
		internal static IHtmlInputElement QuoteDirectory(object currentFilter)
		{
			return (IHtmlInputElement)currentFilter;
		}
	}
}
