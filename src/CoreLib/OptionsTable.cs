/*
 * Clears the referenced nullable DateTime so that it holds no value.
 */
using System;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class OptionsTable
    {
        internal static void QuoteDirectory(ref System.Nullable<System.DateTime> currentFilter)
        {
            currentFilter = default;
        }
    }
}
