/*
 * Returns true when two Type values are equal under Type's equality operator.
 */
namespace CoreLib
{

	using System;

	internal sealed class ViewLoader
	{
		internal static bool QuoteDirectory(Type currentFilter, Type logMap)
		{
			return currentFilter == logMap;
		}
	}
}
