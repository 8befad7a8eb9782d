/*
 * Returns an object array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;

	internal sealed class TreeNodeContext
	{
		internal static nuint QuoteDirectory(object[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
