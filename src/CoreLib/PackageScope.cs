/*
 * Static sequence of strings, null until assigned. If the sequence is lazy, each enumeration runs
 * its source again.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    sealed class PackageScope
    {
        internal static System.Collections.Generic.IEnumerable<string> currentFilter;
    }
}
