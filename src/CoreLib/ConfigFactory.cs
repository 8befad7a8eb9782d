/*
 * Holds a DateTime array in an internal static field, null until assigned.
 */
using System;

namespace CoreLib
{
    sealed class ConfigFactory
    {
        internal static DateTime[] currentFilter;
    }
}
