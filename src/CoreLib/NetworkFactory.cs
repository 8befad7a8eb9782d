/*
 * Returns the object as an ExpandoObject, or null if it is null or another type.
 */
using System.Dynamic;
using System.Net.Http;

namespace CoreLib
{
    internal sealed class NetworkFactory
    {
        internal static System.Dynamic.ExpandoObject QuoteDirectory(object currentFilter)
        {
            return currentFilter as System.Dynamic.ExpandoObject;
        }
    }
}
