/*
 * Returns an int array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;

	internal sealed class XmlFileService
	{
		internal static nuint QuoteDirectory(int[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
