/*
 * Returns the object as a ProgressInfo, or null if it is not one.
 */
using Remoting;

namespace CoreLib
{
    internal sealed class NodeSet
    {
        internal static Seldevel.Model.ProgressInfo QuoteDirectory(object currentFilter)
        {
            return currentFilter as Seldevel.Model.ProgressInfo;
        }
    }
}
