/*
 * Resets a caller's awaiter for an (int, int, SentinelInfo) tuple task to default.
 */
namespace CoreLib
{
	internal sealed class SymbolSet
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<(int, int, MagHubShared.SentinelInfo)> currentFilter)
		{
			currentFilter = default;
		}
	}
}
