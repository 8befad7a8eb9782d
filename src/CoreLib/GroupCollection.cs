/*
 * Direct-casts an object to PackageCollection, throwing on a type mismatch.
 */
namespace CoreLib
{
    internal sealed class GroupCollection
    {
        internal static PackageCollection QuoteDirectory(object currentFilter)
        {
            return (PackageCollection)currentFilter;
        }
    }
}
