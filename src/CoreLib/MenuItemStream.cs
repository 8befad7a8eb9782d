/*
 * Clears the referenced nullable ushort, leaving it with no value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class MenuItemStream
    {
        internal static void QuoteDirectory(ref System.Nullable<ushort> currentFilter)
        {
            currentFilter = default;
        }
    }
}
