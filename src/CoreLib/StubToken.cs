/*
 * Returns the object as AggregateException, or null when it is another type.
 */
namespace CoreLib
{

	using System;

	internal sealed class StubToken
	{
		internal static AggregateException QuoteDirectory(object currentFilter)
		{
			return currentFilter as AggregateException;
		}
	}
}
