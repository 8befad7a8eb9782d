/*
 * Returns a bool array's length as nuint; a null array throws.
 */
using System;

namespace CoreLib
{
    internal sealed class MethodEditor
    {
        internal static nuint QuoteDirectory(bool[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}
