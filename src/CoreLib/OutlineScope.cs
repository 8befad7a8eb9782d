/*
 * Returns the runtime type handle of System.Dynamic.ExpandoObject from its typeof expression.
 */
using System;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class OutlineScope
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(System.Dynamic.ExpandoObject).TypeHandle;
        }
    }
}
