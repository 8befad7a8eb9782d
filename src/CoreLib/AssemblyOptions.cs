/*
 * Holds one parameterless Action in a static field; invoking it while it is null throws
 * NullReferenceException.
 */
using System;

namespace CoreLib
{
    sealed class AssemblyOptions
    {
        internal static Action currentFilter;
    }
}
