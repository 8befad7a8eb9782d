/*
 * Casts an object to Action<ControlHtmlElement, ControlElementPosition>; null stays null, while
 * any other type throws InvalidCastException.
 */
namespace CoreLib
{

	using System;
	using Seldevel.ScriptedDOMPage;

	internal sealed class TreeNode
	{
		internal static Action<ControlHtmlElement, ControlElementPosition> QuoteDirectory(object currentFilter)
		{
			return (Action<ControlHtmlElement, ControlElementPosition>) currentFilter;
		}
	}
}
