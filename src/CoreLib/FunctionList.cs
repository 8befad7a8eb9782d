/*
 * Returns the object as an AlertSystem, or null if it is not one.
 */
namespace CoreLib
{
    internal sealed class FunctionList
    {
        internal static Seldevel.Alerts.AlertSystem QuoteDirectory(object currentFilter)
        {
            return currentFilter as Seldevel.Alerts.AlertSystem;
        }
    }
}
