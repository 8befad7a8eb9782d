/*
 * Resets a caller's SentinelInfo task awaiter to default, releasing its reference to the awaited
 * task.
 */
namespace CoreLib
{
	using MagHubShared;

	internal sealed class WindowAttribute
	{
		internal static void QuoteDirectory(
			ref System.Runtime.CompilerServices.TaskAwaiter<MagHubShared.SentinelInfo> currentFilter)
		{
			currentFilter = default;
		}

	}

}
