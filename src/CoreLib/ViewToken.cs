/*
 * Resets a caller's CancellationToken to default, which is CancellationToken.None and can never be
 * cancelled.
 */
namespace CoreLib
{
	using System.Threading;

	internal sealed class ViewToken
	{
		internal static void QuoteDirectory(ref CancellationToken currentFilter)
		{
			currentFilter = default;
		}
	}
}
