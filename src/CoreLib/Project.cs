/*
 * Static list of pending tasks that yield ConditionSettings, null until created.
 */
namespace CoreLib
{
    sealed class Project
    {
        internal static System.Collections.Generic.List<System.Threading.Tasks.Task<ConditionSettings>> currentFilter;
    }
}
