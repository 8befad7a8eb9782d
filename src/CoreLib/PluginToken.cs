/*
 * Returns a double array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;

	internal sealed class PluginToken
	{
		internal static nuint QuoteDirectory(double[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
