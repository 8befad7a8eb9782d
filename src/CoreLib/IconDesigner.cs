/*
 * Direct-casts an object to DiskToken, throwing on a type mismatch.
 */
namespace CoreLib
{
    internal sealed class IconDesigner
    {
        internal static DiskToken QuoteDirectory(object currentFilter)
        {
            return (DiskToken)currentFilter;
        }
    }
}
