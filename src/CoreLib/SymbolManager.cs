/*
 * Resets a caller's ComponentConverter task awaiter to default through the ref.
 */
namespace CoreLib
{
	internal sealed class SymbolManager
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<ComponentConverter> currentFilter)
		{
			currentFilter = default;
		}
	}
}
