/*
 * Joins strings without a separator, and null elements act as empty, so {"a", null, "b"} gives
 * "ab".
 */
namespace CoreLib
{
	using System;

	internal sealed class QueueFactory
	{
		internal static string QuoteDirectory(string[] currentFilter)
		{
			return String.Concat(currentFilter);
		}
	}
}
