/*
 * Returns the runtime type handle of uint, that is System.UInt32.
 */
using System;

namespace CoreLib
{
    internal sealed class MemoryList
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(uint).TypeHandle;
        }
    }
}
