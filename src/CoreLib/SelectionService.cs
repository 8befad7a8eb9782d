/*
 * Resets a caller's ImageLoader variable to its default value through the ref.
 */
namespace CoreLib
{
	internal sealed class SelectionService
	{
		internal static void QuoteDirectory(ref ImageLoader currentFilter)
		{
			currentFilter = default;
		}
	}

}
