/*
 * Direct-casts an object to DirectoryCollection, throwing on a type mismatch instead of returning
 * null.
 */
namespace CoreLib
{
    internal sealed class EmulatorAttribute
    {
        internal static DirectoryCollection QuoteDirectory(object currentFilter)
        {
            return (DirectoryCollection)currentFilter;
        }
    }
}
