/*
 * Returns the number of IPAddress entries in an array as nuint; a null array throws.
 */
using System;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class OutlineService
    {
        internal static nuint QuoteDirectory(System.Net.IPAddress[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}
