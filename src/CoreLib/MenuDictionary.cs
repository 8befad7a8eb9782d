/*
 * Direct-casts an object to a parameterless Action; a mismatched type throws.
 */
using System;
using Microsoft.Win32;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class MenuDictionary
    {
        internal static Action QuoteDirectory(object currentFilter)
        {
            return (Action)currentFilter;
        }
    }
}
