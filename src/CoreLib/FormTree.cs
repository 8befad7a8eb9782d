namespace CoreLib
{
    /// <summary>
    /// Holds one helper that joins four strings.
    /// </summary>
    internal sealed class FormTree
    {
        internal static string QuoteDirectory(string currentFilter, string logMap, string idToken, string tracordAA)
        {
            return string.Concat(currentFilter, logMap, idToken, tracordAA);
        }
    }
}
