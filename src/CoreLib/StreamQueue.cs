/*
 * Holds one non-generic Task in a static field, null until assigned.
 */
using Newtonsoft.Json;

namespace CoreLib
{
    sealed class StreamQueue
    {
        internal static System.Threading.Tasks.Task currentFilter;
    }
}
