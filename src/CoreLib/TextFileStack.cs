/*
 * Resets a caller's awaiter for a SentinelInfo array task to default through the ref.
 */
namespace CoreLib
{
	internal sealed class TextFileStack
	{
		internal static void QuoteDirectory(
			ref System.Runtime.CompilerServices.TaskAwaiter<MagHubShared.SentinelInfo[]> currentFilter)
		{
			currentFilter = default;
		}
	}

}
