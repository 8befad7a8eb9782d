/*
 * Holds one pending Task<string> in an internal static field, null until assigned.
 */
using MagHubClient;

namespace CoreLib
{
    sealed class DatabaseTree
    {
        internal static System.Threading.Tasks.Task<string> currentFilter;
    }
}
