/*
 * Returns the runtime type handle of the System.TimeSpan structure.
 */
using System;

namespace CoreLib
{
    internal sealed class OptionsList
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(TimeSpan).TypeHandle;
        }
    }
}
