using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that views a combined delegate as MenuItemType.
    /// </summary>
    internal sealed class AddinToken
    {
        internal static MenuItemType QuoteDirectory(Delegate currentFilter)
        {
            // Delegate.Combine and Delegate.Remove return Delegate; null stays null.
            return (MenuItemType)currentFilter;
        }
    }
}
