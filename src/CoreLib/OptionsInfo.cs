/*
 * Returns the object as a ConnectionTree, or null otherwise.
 */
namespace CoreLib
{
    internal sealed class OptionsInfo
    {
        internal static ConnectionTree QuoteDirectory(object currentFilter)
        {
            return currentFilter as ConnectionTree;
        }
    }
}
