/*
 * Returns the runtime type handle of System.Void, as given by typeof(void).
 */
using System;

namespace CoreLib
{
    internal sealed class OptionsFactory
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(void).TypeHandle;
        }
    }
}
