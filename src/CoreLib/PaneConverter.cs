/*
 * Direct-casts an object to MetaUI.SettingChangedHandler; a mismatched type throws rather than
 * returning null.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace CoreLib
{
    internal sealed class PaneConverter
    {
        internal static MetaUI.SettingChangedHandler QuoteDirectory(object currentFilter)
        {
            return (MetaUI.SettingChangedHandler)currentFilter;
        }
    }
}
