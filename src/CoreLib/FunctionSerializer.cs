/*
 * Returns the runtime type handle of ProjectContext, as given by its typeof expression.
 */
using System;
using Remoting;

namespace CoreLib
{
    internal sealed class FunctionSerializer
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(ProjectContext).TypeHandle;
        }
    }
}
