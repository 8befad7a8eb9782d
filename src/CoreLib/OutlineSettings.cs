/*
 * Keeps one System.Version in a static field. Version compares component by component, so 1.10 is
 * greater than 1.9.
 */
using System;

namespace CoreLib
{
    sealed class OutlineSettings
    {
        internal static Version currentFilter;
    }
}
