using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that views a combined delegate as SymbolLayout.
    /// </summary>
    internal sealed class AssemblyProvider
    {
        internal static SymbolLayout QuoteDirectory(Delegate currentFilter)
        {
            // Delegate.Combine and Delegate.Remove return Delegate; null stays null.
            return (SymbolLayout)currentFilter;
        }
    }
}
