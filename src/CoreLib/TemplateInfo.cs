/*
 * Casts an object to BookmarkSite, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class TemplateInfo
	{
		internal static BookmarkSite QuoteDirectory(object currentFilter)
		{
			return (BookmarkSite)currentFilter;
		}
	}

}
