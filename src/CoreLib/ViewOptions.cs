/*
 * Casts an object to Action<TextBoxControlHtmlElement, string>; null stays null, and an object of
 * any other type throws InvalidCastException.
 */
namespace CoreLib
{
	using System;
	using System.Net.NetworkInformation;
	using Seldevel.ScriptedDOMPage;

	internal sealed class ViewOptions
	{
		internal static Action<TextBoxControlHtmlElement, string> QuoteDirectory(object currentFilter)
		{
			return (Action<TextBoxControlHtmlElement, string>)currentFilter;
		}
	}

}
