/*
 * Casts an object to IHtmlSelectElement; null stays null, and other types throw
 * InvalidCastException.
 */
namespace CoreLib
{
	using AngleSharp.Html.Dom;

	internal sealed class StreamEditor
	{
		internal static IHtmlSelectElement QuoteDirectory(object currentFilter)
		{
			return (IHtmlSelectElement)currentFilter;
		}
	}
}
