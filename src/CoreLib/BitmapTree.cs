/*
 * Void callback type for handlers receiving an ISummaryChangedEventArgs.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate void BitmapTree(ISummaryChangedEventArgs args);
}
