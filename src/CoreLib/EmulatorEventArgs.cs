/*
 * Converts a double to decimal; NaN, infinity or values outside decimal's range throw
 * OverflowException.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;

namespace CoreLib
{
    internal sealed class EmulatorEventArgs
    {
        internal static decimal QuoteDirectory(double currentFilter)
        {
            return (decimal)currentFilter;
        }
    }
}
