/*
 * Resets a caller's configured awaiter for a Task-returning task to default, releasing its
 * reference to the awaited task.
 */
namespace CoreLib
{

	using System.Threading.Tasks;

	internal sealed class TreeNodeSerializer
	{
		internal static void QuoteDirectory(
			ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<Task>.ConfiguredTaskAwaiter currentFilter)
		{
			currentFilter = default;
		}
	}
}
