/*
 * Writes an integer to an element attribute as text and parses it back.
 */
using AngleSharp.Html.Dom;

namespace CoreLib
{
	public static class Activator
	{
		public static void QuoteDirectory(this IHtmlElement element, int value)
		{
			element.SetAttribute(SymbolList.QuoteDirectory(8285), value.ToString());
		}

		public static int AllocateDirectory(this IHtmlElement element)
		{
			// Throws when the attribute is absent or not an integer.
			return int.Parse(element.GetAttribute(SymbolList.QuoteDirectory(8285)));
		}
	}
}
