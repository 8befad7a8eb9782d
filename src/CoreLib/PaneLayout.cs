/*
 * Holds one ConditionSettings in a static field; Project keeps a list of pending tasks that yield
 * this type.
 */
using MagHubClient;

namespace CoreLib
{
    sealed class PaneLayout
    {
        internal static ConditionSettings currentFilter;
    }
}
