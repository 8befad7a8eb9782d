/*
 * Static map from int keys to SymbolEditor values, null until created.
 */
namespace CoreLib
{
    sealed class ConnectionTable
    {
        internal static System.Collections.Generic.Dictionary<int, SymbolEditor> currentFilter;
    }
}
