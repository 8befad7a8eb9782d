/*
 * Direct-casts an object to an Action taking a ComponentConverter and a SymbolEditor; a mismatched
 * type throws.
 */
using System;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class FormStack
    {
        internal static Action<ComponentConverter, SymbolEditor> QuoteDirectory(object currentFilter)
        {
            return (Action<ComponentConverter, SymbolEditor>)currentFilter;
        }
    }
}
