/*
 * Resets a caller's configured ILicense task awaiter to default, releasing its reference to the
 * awaited task.
 */
namespace CoreLib
{
	using Seldevel.Licensing;

	internal sealed class SolutionResolver
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<ILicense>.ConfiguredTaskAwaiter currentFilter)
		{
			currentFilter = default;
		}
	}

}
