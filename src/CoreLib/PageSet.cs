/*
 * Allocates a DockingPaneEventArgs array of the given length, each slot at its default value.
 */
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class PageSet
    {
        internal static DockingPaneEventArgs[] QuoteDirectory(int currentFilter)
        {
            return new DockingPaneEventArgs[currentFilter];
        }
    }
}
