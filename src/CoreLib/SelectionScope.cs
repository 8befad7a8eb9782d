/*
 * Returns a string array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;

	internal sealed class SelectionScope
	{
		internal static nuint QuoteDirectory(string[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
