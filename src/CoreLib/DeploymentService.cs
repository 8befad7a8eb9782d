namespace CoreLib
{
    /// <summary>
    /// Holds one helper that joins three values as text.
    /// </summary>
    internal sealed class DeploymentService
    {
        internal static string QuoteDirectory(object currentFilter, object logMap, object idToken)
        {
            // Each value is turned into text with ToString; a null counts as empty.
            return string.Concat(currentFilter, logMap, idToken);
        }
    }
}
