/*
 * Returns the length of an ISessionSnapshot array as nuint; a null array throws
 * NullReferenceException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class LineToken
    {
        internal static nuint QuoteDirectory(Seldevel.Persistence.ISessionSnapshot[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}
