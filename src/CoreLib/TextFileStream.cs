/*
 * Returns the object as StoreInfo, or null when it is another type.
 */
namespace CoreLib
{
	internal sealed class TextFileStream
	{
		internal static StoreInfo QuoteDirectory(object currentFilter)
		{
			return currentFilter as StoreInfo;
		}
	}
}
