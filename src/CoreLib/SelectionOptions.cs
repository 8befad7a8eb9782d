/*
 * Returns a DiskStream array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;
	using static PartitionResolver;

	internal sealed class SelectionOptions
	{
		internal static nuint QuoteDirectory(DiskStream[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
