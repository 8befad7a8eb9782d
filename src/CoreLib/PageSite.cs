/*
 * Allocates a VectorStack array of the given length; a negative length throws.
 */
namespace CoreLib
{
    internal sealed class PageSite
    {
        internal static VectorStack[] QuoteDirectory(int currentFilter)
        {
            return new VectorStack[currentFilter];
        }
    }
}
