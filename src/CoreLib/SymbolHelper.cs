/*
 * Returns a SymbolEditor array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;

	internal sealed class SymbolHelper
	{
		internal static nuint QuoteDirectory(SymbolEditor[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
