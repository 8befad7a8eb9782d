namespace CoreLib
{
    /// <summary>
    /// Holds one helper that allocates a byte array.
    /// </summary>
    internal sealed class BuilderProvider
    {
        internal static byte[] QuoteDirectory(int currentFilter)
        {
            // Zero-filled; a negative size throws OverflowException.
            return new byte[currentFilter];
        }
    }
}
