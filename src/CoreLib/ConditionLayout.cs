/*
 * Keeps one IRouteHostStat in an assembly-wide static field, null until assigned.
 */
namespace CoreLib
{
    sealed class ConditionLayout
    {
        internal static Seldevel.Model.IRouteHostStat currentFilter;
    }
}
