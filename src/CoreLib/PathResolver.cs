/*
 * Returns the object as a Seldevel Enumeration, or null if it is not one.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class PathResolver
    {
        internal static Seldevel.Utils.Enumeration QuoteDirectory(object currentFilter)
        {
            return currentFilter as Seldevel.Utils.Enumeration;
        }
    }
}
