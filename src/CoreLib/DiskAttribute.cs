/*
 * Static array of StackTrace snapshots, null until assigned.
 */
using System.Diagnostics.CodeAnalysis;

namespace CoreLib
{
    sealed class DiskAttribute
    {
        internal static System.Diagnostics.StackTrace[] currentFilter;
    }
}
