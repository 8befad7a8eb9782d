/*
 * Keeps one ISquad in an internal static field, null until assigned.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    sealed class EditorScope
    {
        internal static ISquad currentFilter;
    }
}
