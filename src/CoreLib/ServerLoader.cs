/*
 * Returns a DateTime array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{

	using System;

	internal sealed class ServerLoader
	{
		internal static nuint QuoteDirectory(DateTime[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
