/*
 * Returns the length of an EncodingInfo array as nuint; a null array throws.
 */
using System;
using System.Text;

namespace CoreLib
{
    internal sealed class NetworkSerializer
    {
        internal static nuint QuoteDirectory(System.Text.EncodingInfo[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}
