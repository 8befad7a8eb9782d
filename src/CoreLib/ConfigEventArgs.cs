namespace CoreLib
{
    /// <summary>
    /// Holds one helper that joins three strings.
    /// </summary>
    internal sealed class ConfigEventArgs
    {
        internal static string QuoteDirectory(string currentFilter, string logMap, string idToken)
        {
            // A null operand counts as empty.
            return currentFilter + logMap + idToken;
        }
    }
}
