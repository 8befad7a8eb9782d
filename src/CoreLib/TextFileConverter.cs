/*
 * Resets a caller's ushort-to-SymbolEditor pair to default, which gives key zero and a default
 * value.
 */
namespace CoreLib
{
	using System.Collections.Generic;

	internal sealed class TextFileConverter
	{
		internal static void QuoteDirectory(
			ref KeyValuePair<ushort, SymbolEditor> currentFilter)
		{
			currentFilter = default;
		}
	}
}
