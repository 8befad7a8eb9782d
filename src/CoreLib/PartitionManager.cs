/*
 * Direct-casts an object to ActivityDictionary; a mismatched type throws.
 */
using System.Diagnostics.CodeAnalysis;

namespace CoreLib
{
    internal sealed class PartitionManager
    {
        internal static ActivityDictionary QuoteDirectory(object currentFilter)
        {
            return (ActivityDictionary)currentFilter;
        }
    }
}
