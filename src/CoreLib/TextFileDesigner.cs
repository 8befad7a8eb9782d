/*
 * Resets a caller's nullable bool to null through the ref.
 */
namespace CoreLib
{
	internal sealed class TextFileDesigner
	{
		internal static void QuoteDirectory(ref bool? currentFilter)
		{
			currentFilter = default;
		}
	}

}
