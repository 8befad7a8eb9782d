/*
 * Resets a caller's TimeSpan to zero by assigning default through the ref.
 */
namespace CoreLib
{

	using System;

	internal sealed class StubFactory
	{
		internal static void QuoteDirectory(ref TimeSpan currentFilter)
		{
			currentFilter = default;
		}
	}

}
