/*
 * Direct-casts an object to DisplaySettingsChangedHandler; a mismatched type throws rather than
 * returning null.
 */
using System.Dynamic;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class MemoryType
    {
        internal static Seldevel.Settings.DisplaySettingsChangedHandler QuoteDirectory(object currentFilter)
        {
            return (Seldevel.Settings.DisplaySettingsChangedHandler)currentFilter;
        }
    }
}
