/*
 * Resets a caller's awaiter for an ILookup<string, string> task to default through the ref.
 */
namespace CoreLib
{
	using System.Linq;
	using Seldevel;

	internal sealed class SymbolType
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<ILookup<string, string>> currentFilter)
		{
			currentFilter = default;
		}
	}
}
