/*
 * Returns a PackageService array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;

	internal sealed class ToolbarSite
	{
		internal static nuint QuoteDirectory(PackageService[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}

}
