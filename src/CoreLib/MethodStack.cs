/*
 * Direct-casts an object to an Action taking an Exception; a mismatched type throws.
 */
using System;

namespace CoreLib
{
    internal sealed class MethodStack
    {
        internal static Action<Exception> QuoteDirectory(object currentFilter)
        {
            return (Action<Exception>)currentFilter;
        }
    }
}
