using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that returns the Guid type handle.
    /// </summary>
    internal sealed class DomainStack
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(Guid).TypeHandle;
        }
    }
}
