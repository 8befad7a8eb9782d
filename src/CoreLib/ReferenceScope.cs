/*
 * Allocates a default-filled DateTime array of the given length; a negative length throws
 * OverflowException.
 */
namespace CoreLib
{
	using System;

	internal sealed class ReferenceScope
	{
		internal static DateTime[] QuoteDirectory(int currentFilter)
		{
			return new DateTime[currentFilter];
		}
	}
}
