/*
 * Resets a caller's ArraySegment<PackageService> to default, which is an empty segment with no
 * array.
 */
namespace CoreLib
{
	using System;

	internal sealed class ServerStack
	{
		internal static void QuoteDirectory(ref ArraySegment<PackageService> currentFilter)
		{
			currentFilter = default;
		}
	}

}
