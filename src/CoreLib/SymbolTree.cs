/*
 * Returns true when two PropertyInfo values differ under PropertyInfo's inequality operator.
 */
namespace CoreLib
{
	using System.Reflection;

	internal sealed class SymbolTree
	{
		internal static bool QuoteDirectory(PropertyInfo currentFilter, PropertyInfo logMap)
		{
			return currentFilter != logMap;
		}
	}
}
