/*
 * Returns a VectorStack array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;

	internal sealed class TemplateContext
	{
		internal static nuint QuoteDirectory(VectorStack[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
