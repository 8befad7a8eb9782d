namespace CoreLib
{
    /// <summary>
    /// Holds one helper that allocates a SymbolEditor array.
    /// </summary>
    internal sealed class ConfigToken
    {
        internal static SymbolEditor[] QuoteDirectory(int currentFilter)
        {
            // Every slot starts null.
            return new SymbolEditor[currentFilter];
        }
    }
}
