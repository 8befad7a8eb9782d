/*
 * Reads the stopwatch timestamp and converts it to 100-nanosecond ticks, 10,000,000 per second.
 */
using System.Diagnostics;

namespace CoreLib
{
	public static class DockingPaneAttribute
	{
		public static long QuoteDirectory()
		{
			return (long) ( ( (double) Stopwatch.GetTimestamp() / (double) Stopwatch.Frequency ) * 10000000 );
		}
	}
}
