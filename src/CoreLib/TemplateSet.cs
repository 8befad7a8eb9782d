/*
 * Returns true when the first TimeSpan is strictly longer; for example, 3s and 2s gives true.
 */
namespace CoreLib
{
	using System;

	internal sealed class TemplateSet
	{
		internal static bool QuoteDirectory(TimeSpan currentFilter, TimeSpan logMap)
		{
			return currentFilter > logMap;
		}
	}

}
