/*
 * Returns true when the first TimeSpan is no longer than the second; for example, 2s and 2s gives
 * true.
 */
namespace CoreLib
{

	using System;

	internal sealed class ProjectInvoker
	{
		internal static bool QuoteDirectory(TimeSpan currentFilter, TimeSpan logMap)
		{
			return currentFilter <= logMap;
		}
	}

}
