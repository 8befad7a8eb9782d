using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that tests whether a type can be used as another.
    /// </summary>
    internal sealed class DialogInvoker
    {
        internal static bool QuoteDirectory(Type currentFilter, Type logMap)
        {
            // True when currentFilter is logMap or derives from or implements it.
            return logMap.IsAssignableFrom(currentFilter);
        }
    }
}
