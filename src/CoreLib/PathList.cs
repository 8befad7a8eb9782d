/*
 * Direct-casts an object to RegistryFactory, throwing on a type mismatch.
 */
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class PathList
    {
        internal static RegistryFactory QuoteDirectory(object currentFilter)
        {
            return (RegistryFactory)currentFilter;
        }
    }
}
