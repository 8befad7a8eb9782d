/*
 * Casts an object to Action<CheckableControlHtmlElement>; null stays null, and other types throw
 * InvalidCastException.
 */
namespace CoreLib
{

	using System;
	using Seldevel.ScriptedDOMPage;

	internal sealed class ResourceQueue
	{
		internal static Action<CheckableControlHtmlElement> QuoteDirectory(object currentFilter)
		{
			return (Action<CheckableControlHtmlElement>)currentFilter;
		}
	}
}
