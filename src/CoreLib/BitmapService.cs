namespace CoreLib
{
    /// <summary>
    /// Holds one helper that resets an IconResolver passed by reference.
    /// </summary>
    internal sealed class BitmapService
    {
        internal static void QuoteDirectory(ref IconResolver currentFilter)
        {
            currentFilter = default;
        }
    }
}
