/*
 * Resets a caller's nullable BigInteger to null by assigning default through the ref.
 */
namespace CoreLib
{
	using System.Net.NetworkInformation;
	using System.Numerics;

	internal sealed class SelectionContext
	{
		internal static void QuoteDirectory(ref BigInteger? currentFilter)
		{
			currentFilter = default;
		}
	}
}
