using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that casts an exception to EmulatorProvider.
    /// </summary>
    internal sealed class AspectStream
    {
        internal static EmulatorProvider QuoteDirectory(Exception currentFilter)
        {
            // A hard cast: another exception type throws InvalidCastException.
            return (EmulatorProvider)currentFilter;
        }
    }
}
