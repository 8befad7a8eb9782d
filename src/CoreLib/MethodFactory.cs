/*
 * Direct-casts an object to the non-generic IList; a null object yields null and a non-list
 * throws.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class MethodFactory
    {
        internal static System.Collections.IList QuoteDirectory(object currentFilter)
        {
            return (System.Collections.IList)currentFilter;
        }
    }
}
