/*
 * Allocates a zero-filled float array of the given length; a negative length throws
 * OverflowException.
 */
namespace CoreLib
{
	internal sealed class WindowProvider
	{
		internal static float[] QuoteDirectory(int currentFilter)
		{
			return new float[currentFilter];
		}
	}
}
