/*
 * Returns the runtime type handle of StreamLoader, obtained through typeof.
 */
using System;

namespace CoreLib
{
    internal sealed class NetworkSet
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(StreamLoader).TypeHandle;
        }
    }
}
