/*
 * Returns the runtime type handle of TargetInvocationException, the exception reflection raises
 * around errors from invoked members.
 */
using System;
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class PartitionStream
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(System.Reflection.TargetInvocationException).TypeHandle;
        }
    }
}
