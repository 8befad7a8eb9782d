/*
 * Returns true when two TimeSpans differ; for example, 1s and 1000ms gives false.
 */
namespace CoreLib
{
	using System;

	internal sealed class TreeNodeToken
	{
		internal static bool QuoteDirectory(TimeSpan currentFilter, TimeSpan logMap)
		{
			return currentFilter != logMap;
		}
	}

}
