using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that views a combined delegate as Icon.
    /// </summary>
    internal sealed class ContextQueue
    {
        internal static Icon QuoteDirectory(Delegate currentFilter)
        {
            // Delegate.Combine and Delegate.Remove return Delegate; null stays null.
            return (Icon)currentFilter;
        }
    }
}
