/*
 * Holds one Json.NET JToken in a static field shared across the assembly, null until set.
 */
using AngleSharp.Dom;
using LiteHtmlSharp;

namespace CoreLib
{
    sealed class AddinTable
    {
        internal static Newtonsoft.Json.Linq.JToken currentFilter;
    }
}
