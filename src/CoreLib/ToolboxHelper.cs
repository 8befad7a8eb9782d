/*
 * Casts an object to Action<string>; null stays null, and other types throw InvalidCastException.
 */
namespace CoreLib
{

	using System;
	using Seldevel.ScriptedDOMPage;

	internal sealed class ToolboxHelper
	{
		internal static Action<string> QuoteDirectory(object currentFilter)
		{
			return (Action<string>)currentFilter;
		}
	}
}
