/*
 * Resets a caller's SsdpDevice task awaiter to default, releasing its reference to the awaited
 * task.
 */
namespace CoreLib
{
	using SsdpRadar;
	using System.Net.NetworkInformation;

	internal sealed class SelectionToken
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<SsdpDevice> currentFilter)
		{
			currentFilter = default;
		}
	}
}
