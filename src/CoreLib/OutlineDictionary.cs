/*
 * Returns the object as an IPEndPoint, or null if it is null or another type.
 */
using System.Net;

namespace CoreLib
{
    internal sealed class OutlineDictionary
    {
        internal static System.Net.IPEndPoint QuoteDirectory(object currentFilter)
        {
            return currentFilter as System.Net.IPEndPoint;
        }
    }
}
