/*
 * Returns the runtime type handle of System.Exception itself, not of any derived exception type.
 */
using System;
using System.Security.Policy;

namespace CoreLib
{
    internal sealed class GroupDesigner
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(Exception).TypeHandle;
        }
    }
}
