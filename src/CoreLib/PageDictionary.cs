/*
 * Allocates an array of string and object tuples of the given length, each with both items null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CoreLib
{
    internal sealed class PageDictionary
    {
        internal static System.ValueTuple<string, object>[] QuoteDirectory(int currentFilter)
        {
            return new System.ValueTuple<string, object>[currentFilter];
        }
    }
}
