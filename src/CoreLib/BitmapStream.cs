using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that views a combined delegate as OutlineLayout.
    /// </summary>
    internal sealed class BitmapStream
    {
        internal static OutlineLayout QuoteDirectory(Delegate currentFilter)
        {
            // Delegate.Combine and Delegate.Remove return Delegate; null stays null.
            return (OutlineLayout)currentFilter;
        }
    }
}
