/*
 * Casts an object to BookmarkInvoker, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class ViewDictionary
	{
		internal static BookmarkInvoker QuoteDirectory(object currentFilter)
		{
			return (BookmarkInvoker)currentFilter;
		}
	}

}
