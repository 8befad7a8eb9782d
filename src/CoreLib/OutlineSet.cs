/*
 * Holds one Exception in an assembly-wide static field, null until assigned.
 */
using System;
using System.Dynamic;

namespace CoreLib
{
    sealed class OutlineSet
    {
        internal static Exception currentFilter;
    }
}
