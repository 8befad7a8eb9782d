/*
 * Keeps one MetaUI Trait in an internal static field, at its default value until assigned.
 */
using MetaUI;

namespace CoreLib
{
    sealed class ProcessQueue
    {
        internal static Trait currentFilter;
    }
}
