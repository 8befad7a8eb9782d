/*
 * Adds two TimeSpans, so 1h plus 30m gives 1h30m; a sum beyond the range throws OverflowException.
 */
namespace CoreLib
{
	using System;

	internal sealed class ResourceAttribute
	{
		internal static TimeSpan QuoteDirectory(TimeSpan currentFilter, TimeSpan logMap)
		{
			return currentFilter + logMap;
		}
	}
}
