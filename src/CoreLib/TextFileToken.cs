/*
 * Allocates a string array of the given length with all elements null; a negative length throws
 * OverflowException.
 */
namespace CoreLib
{

	using System;

	internal sealed class TextFileToken
	{
		internal static string[] QuoteDirectory(int currentFilter)
		{
			return new String[currentFilter];
		}
	}

}
