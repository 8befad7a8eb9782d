/*
 * Allocates a zero-filled double array of the given length; a negative length throws
 * OverflowException.
 */
namespace CoreLib
{
	internal sealed class ResourceConverter
	{
		internal static double[] QuoteDirectory(int currentFilter)
		{
			return new double[currentFilter];
		}
	}
}
