/*
 * Returns the runtime type handle of int, which is System.Int32.
 */
using MessagePack;
using System;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class OptionsSite
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(int).TypeHandle;
        }
    }
}
