/*
 * Static string-to-string dictionary, null until created. Add throws on a duplicate key, while
 * indexer assignment overwrites the existing value.
 */
using System.Collections.Generic;

namespace CoreLib
{
    sealed class StubStack
    {
        internal static Dictionary<string, string> currentFilter;
    }
}
