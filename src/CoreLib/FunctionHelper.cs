/*
 * Returns a ComponentConverter array's length as nuint; a null array throws
 * NullReferenceException.
 */
using System;

namespace CoreLib
{
    internal sealed class FunctionHelper
    {
        internal static nuint QuoteDirectory(ComponentConverter[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}
