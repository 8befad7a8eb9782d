namespace CoreLib
{
    /// <summary>
    /// Holds one helper that allocates an int array.
    /// </summary>
    internal sealed class Disk
    {
        internal static int[] QuoteDirectory(int currentFilter)
        {
            // Zero-filled; a negative size throws OverflowException.
            return new int[currentFilter];
        }
    }
}
