/*
 * Casts an object to Action<ControlHtmlElement>; null stays null, and other types throw
 * InvalidCastException.
 */
namespace CoreLib
{
	using System;
	using Seldevel.ScriptedDOMPage;

	internal sealed class ViewConverter
	{
		internal static Action<ControlHtmlElement> QuoteDirectory(object currentFilter)
		{
			return (Action<ControlHtmlElement>)currentFilter;
		}
	}

}
