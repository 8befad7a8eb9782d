/*
 * Holds a function from DateTime to string in a static field; calling it while it is null throws.
 */
using Microsoft.Data.Sqlite;
using System;

namespace CoreLib
{
    sealed class ConfigTree
    {
        internal static Func<DateTime, string> currentFilter;
    }
}
