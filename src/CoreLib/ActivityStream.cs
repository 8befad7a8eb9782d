namespace CoreLib
{
    /// <summary>
    /// Holds one helper that tests two strings for inequality.
    /// </summary>
    internal sealed class ActivityStream
    {
        internal static bool QuoteDirectory(string currentFilter, string logMap)
        {
            // Ordinal comparison; null differs from every non-null string.
            return currentFilter != logMap;
        }
    }
}
