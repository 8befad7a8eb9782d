using System;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that returns the System.Linq.Enumerable type handle (its assembly is opened to scripts).
    /// </summary>
    internal sealed class AspectDictionary
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(Enumerable).TypeHandle;
        }
    }
}
