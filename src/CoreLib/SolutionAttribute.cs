/*
 * Returns true when the first DateTime is strictly earlier, comparing ticks and ignoring Kind.
 */
namespace CoreLib
{
	using System;

	internal sealed class SolutionAttribute
	{
		internal static bool QuoteDirectory(DateTime currentFilter, DateTime logMap)
		{
			return currentFilter < logMap;
		}
	}
}
