/*
 * Direct-casts an object to a Json.NET JArray; a JObject or other token throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    internal sealed class MenuScope
    {
        internal static JArray QuoteDirectory(object currentFilter)
        {
            return (JArray)currentFilter;
        }
    }
}
