/*
 * Returns the object as a RouteChangedCondition, or null when it is null or of another type.
 */
namespace CoreLib
{
    internal sealed class GroupInvoker
    {
        internal static Seldevel.Alerts.Conditions.RouteChangedCondition QuoteDirectory(object currentFilter)
        {
            return currentFilter as Seldevel.Alerts.Conditions.RouteChangedCondition;
        }
    }
}
