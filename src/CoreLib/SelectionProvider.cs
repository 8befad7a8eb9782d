/*
 * Casts an object to Action<SelectControlHtmlElement, string>; null stays null, and other types
 * throw InvalidCastException.
 */
namespace CoreLib
{
	using System;
	using Seldevel.ScriptedDOMPage;

	internal sealed class SelectionProvider
	{
		internal static Action<SelectControlHtmlElement, string> QuoteDirectory(object currentFilter)
		{
			return (Action<SelectControlHtmlElement, string>)currentFilter;
		}
	}

}
