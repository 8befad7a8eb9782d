/*
 * Direct-casts an object to StubLayout; an object of another type throws.
 */
using System.Net.Http.Headers;

namespace CoreLib
{
    internal sealed class FunctionTable
    {
        internal static StubLayout QuoteDirectory(object currentFilter)
        {
            return (StubLayout)currentFilter;
        }
    }
}
