/*
 * Allocates a WindowToken array of the given length, each slot holding its default; a negative
 * length throws.
 */
namespace CoreLib
{
    internal sealed class LineAttribute
    {
        internal static WindowToken[] QuoteDirectory(int currentFilter)
        {
            return new WindowToken[currentFilter];
        }
    }
}
