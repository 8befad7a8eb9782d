/*
 * Casts an object to IEnumerable<KeyValuePair<string, object>>, which a Dictionary<string, object>
 * satisfies; null stays null, and mismatches throw InvalidCastException.
 */
namespace CoreLib
{
	using System.Collections.Generic;
	using Seldevel.Settings;

	internal sealed class VectorSet
	{
		internal static IEnumerable<KeyValuePair<string, object>> QuoteDirectory(object currentFilter)
		{
			return (IEnumerable<KeyValuePair<string, object>>)currentFilter;
		}
	}
}
