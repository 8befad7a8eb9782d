/*
 * Clears the referenced nullable long so that HasValue becomes false.
 */
using System;

namespace CoreLib
{
    #pragma warning disable S4587
    internal sealed class NodeManager
    {
        internal static void QuoteDirectory(ref System.Nullable<long> currentFilter)
        {
            currentFilter = default;
        }
    }
}
