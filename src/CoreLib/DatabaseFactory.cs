using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that views a combined delegate as FileLoader.
    /// </summary>
    internal sealed class DatabaseFactory
    {
        internal static FileLoader QuoteDirectory(Delegate currentFilter)
        {
            // Delegate.Combine and Delegate.Remove return Delegate; null stays null.
            return (FileLoader)currentFilter;
        }
    }
}
