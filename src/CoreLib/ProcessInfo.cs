/*
 * Casts an object to StoreScope, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class ProcessInfo
	{
		internal static StoreScope QuoteDirectory(object currentFilter)
		{
			return (StoreScope)currentFilter;
		}
	}
}
