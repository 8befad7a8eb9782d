/*
 * Returns the runtime type handle of System.Diagnostics.Process, the type that represents an
 * operating system process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class LineLayout
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(Process).TypeHandle;
        }
    }
}
