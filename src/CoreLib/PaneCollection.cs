/*
 * Direct-casts an object to NetworkList, throwing on a type mismatch instead of giving null.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace CoreLib
{
    internal sealed class PaneCollection
    {
        internal static NetworkList QuoteDirectory(object currentFilter)
        {
            return (NetworkList)currentFilter;
        }
    }
}
