/*
 * Keeps one IProgressInfo in an internal static field, null until assigned.
 */
using Seldevel.Model;

namespace CoreLib
{
    sealed class PathEventArgs
    {
        internal static IProgressInfo currentFilter;
    }
}
