/*
 * Resets a caller's WindowCollection variable to its default value through the ref.
 */
namespace CoreLib
{
	internal sealed class ToolbarFactory
	{
		internal static void QuoteDirectory(ref WindowCollection currentFilter)
		{
			currentFilter = default;
		}
	}
}
