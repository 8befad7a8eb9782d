/*
 * Casts an object to Action<string, int>; null stays null, and other types throw
 * InvalidCastException.
 */
namespace CoreLib
{
	using System;

	internal sealed class WindowSettings
	{
		internal static Action<string, int> QuoteDirectory(object currentFilter)
		{
			return (Action<string,int>)currentFilter;
		}
	}
}
