/*
 * Direct-casts an object to IconConverter, throwing when its type does not match.
 */
namespace CoreLib
{
    #pragma warning disable S2674
    internal sealed class FileFactory
    {
        internal static IconConverter QuoteDirectory(object currentFilter)
        {
            return (IconConverter)currentFilter;
        }
    }
}
