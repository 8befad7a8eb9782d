/*
 * Casts an object to BitmapTree, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class WindowDictionary
	{
		internal static BitmapTree QuoteDirectory(object currentFilter)
		{
			return (BitmapTree)currentFilter;
		}
	}
}
