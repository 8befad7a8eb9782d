/*
 * Keeps an IFormatProvider, the culture hook that formatting and parsing APIs accept, in a static
 * field.
 */
using System;

namespace CoreLib
{
    sealed class DatabaseSettings
    {
        internal static IFormatProvider currentFilter;
    }
}
