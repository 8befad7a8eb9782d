/*
 * Returns the object as a Json.NET JObject, or null when it is some other token or object.
 */
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ImageDictionary
    {
        internal static Newtonsoft.Json.Linq.JObject QuoteDirectory(object currentFilter)
        {
            return currentFilter as Newtonsoft.Json.Linq.JObject;
        }
    }
}
