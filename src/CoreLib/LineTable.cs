/*
 * Direct-casts an object to IEnumerable of object; covariance accepts a List of string, while a
 * List of int or a non-sequence throws InvalidCastException.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;

namespace CoreLib
{
    internal sealed class LineTable
    {
        internal static System.Collections.Generic.IEnumerable<object> QuoteDirectory(object currentFilter)
        {
            return (System.Collections.Generic.IEnumerable<object>)currentFilter;
        }
    }
}
