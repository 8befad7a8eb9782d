/*
 * Returns the object as a non-generic IList, or null if it does not implement that interface.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class GroupResolver
    {
        internal static IList QuoteDirectory(object currentFilter)
        {
            return currentFilter as IList;
        }
    }
}
