using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that views a combined delegate as ToolbarConverter.
    /// </summary>
    internal sealed class ContextInvoker
    {
        internal static ToolbarConverter QuoteDirectory(Delegate currentFilter)
        {
            // Delegate.Combine and Delegate.Remove return Delegate; null stays null.
            return (ToolbarConverter)currentFilter;
        }
    }
}
