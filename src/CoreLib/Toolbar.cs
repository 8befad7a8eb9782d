/*
 * Resets a caller's awaiter for an IPAddress array task to default, dropping its reference to the
 * task.
 */
namespace CoreLib
{
	using System.Net;
	using System.Net.NetworkInformation;

	internal sealed class Toolbar
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<System.Net.IPAddress[]> currentFilter)
		{
			currentFilter = default;
		}
	}
}
