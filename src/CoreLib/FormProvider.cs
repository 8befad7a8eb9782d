/*
 * Subtracts the second TimeSpan from the first, so 5 minutes minus 90 seconds gives 3 minutes 30
 * seconds; overflow throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Seldevel.Alerts;

namespace CoreLib
{
    #pragma warning disable MA0003
    internal sealed class FormProvider
    {
        internal static TimeSpan QuoteDirectory(TimeSpan currentFilter, TimeSpan logMap)
        {
            return currentFilter - logMap;
        }
    }
}
