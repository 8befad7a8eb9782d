using System;
using System.Diagnostics;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that returns the StackTrace type handle.
    /// </summary>
    internal sealed class ActionOptions
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(StackTrace).TypeHandle;
        }
    }
}
