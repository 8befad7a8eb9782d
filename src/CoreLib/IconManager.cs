/*
 * Returns the object as a string, or null if it is null or not a string.
 */
using System.Security.AccessControl;
using Remoting;

namespace CoreLib
{
    internal sealed class IconManager
    {
        internal static string QuoteDirectory(object currentFilter)
        {
            return currentFilter as string;
        }
    }
}
