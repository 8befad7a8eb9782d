/*
 * Allocates a zero-filled short array of the given length; a negative length throws
 * OverflowException.
 */
namespace CoreLib
{
	using System;
	using Seldevel.Alerts;

	internal sealed class StreamInvoker
	{
		internal static short[] QuoteDirectory(int currentFilter)
		{
			return new Int16[currentFilter];
		}
	}
}
