/*
 * Returns the runtime type handle of System.AggregateException, the exception that wraps several
 * inner exceptions.
 */
using System;
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class PluginList
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(System.AggregateException).TypeHandle;
        }
    }
}
