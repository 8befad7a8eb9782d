/*
 * Returns the length of an array of Func of string as nuint; a null array throws.
 */
using System;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class PcitureQueue
    {
        internal static nuint QuoteDirectory(System.Func<string>[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}
