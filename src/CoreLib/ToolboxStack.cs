/*
 * Casts an object to Action<ControlHtmlElement, ControlElementSize>; null stays null, and
 * mismatches throw InvalidCastException.
 */
namespace CoreLib
{

	using System;
	using Seldevel.ScriptedDOMPage;

	internal sealed class ToolboxStack
	{
		internal static Action<ControlHtmlElement, ControlElementSize> QuoteDirectory(object currentFilter)
		{
			return (Action<ControlHtmlElement, ControlElementSize>)currentFilter;
		}
	}
}
