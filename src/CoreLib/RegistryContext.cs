/*
 * Returns true when two Uri values differ under Uri's overloaded inequality operator.
 */
namespace CoreLib
{
	using System;

	internal sealed class RegistryContext
	{
		internal static bool QuoteDirectory(System.Uri currentFilter, System.Uri logMap)
		{
			return currentFilter != logMap;
		}
	}
}
