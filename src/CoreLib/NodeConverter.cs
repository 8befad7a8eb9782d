/*
 * Returns the length of a GroupTree.InterfaceInfo array as nuint; a null array throws.
 */
using System;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class NodeConverter
    {
        internal static nuint QuoteDirectory(GroupTree.InterfaceInfo[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}
