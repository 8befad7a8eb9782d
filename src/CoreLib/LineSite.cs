/*
 * Holds a list of strings in an internal static field, null until created.
 */
using System.Collections.Concurrent;

namespace CoreLib
{
    sealed class LineSite
    {
        internal static System.Collections.Generic.List<string> currentFilter;
    }
}
