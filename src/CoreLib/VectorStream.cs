/*
 * Resets a caller's GroupSite task awaiter to default, releasing its reference to the awaited
 * task.
 */
namespace CoreLib
{
	using System.Collections.Concurrent;

	internal sealed class VectorStream
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<GroupSite> currentFilter)
		{
			currentFilter = default;
		}
	}

}
