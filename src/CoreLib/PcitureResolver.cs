/*
 * Returns the runtime type handle of ConditionList, obtained through typeof.
 */
using System;

namespace CoreLib
{
    internal sealed class PcitureResolver
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(ConditionList).TypeHandle;
        }
    }
}
