/*
 * Direct-casts an object to SymbolEditor, throwing on a type mismatch.
 */
namespace CoreLib
{
    internal sealed class IconStack
    {
        internal static SymbolEditor QuoteDirectory(object currentFilter)
        {
            return (SymbolEditor)currentFilter;
        }
    }
}
