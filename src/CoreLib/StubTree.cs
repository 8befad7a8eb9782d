/*
 * Returns true when the first decimal is strictly less; for example, 1.5 and 2 gives true.
 */
namespace CoreLib
{
	internal sealed class StubTree
	{
		internal static bool QuoteDirectory(decimal currentFilter, decimal logMap)
		{
			return currentFilter < logMap;
		}
	}

}
