/*
 * Returns the runtime type handle of System.DateTimeOffset, read from its typeof expression.
 */
using System;

namespace CoreLib
{
    internal sealed class FileTree
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(DateTimeOffset).TypeHandle;
        }
    }
}
