/*
 * Casts an object to StoreSet, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class XmlFileResolver
	{
		internal static StoreSet QuoteDirectory(object currentFilter)
		{
			return (StoreSet)currentFilter;
		}
	}

}
