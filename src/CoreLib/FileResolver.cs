/*
 * Direct-casts an object to GeneralSettingsChangedHandler; a mismatched type throws rather than
 * returning null.
 */
using System.Diagnostics.Contracts;
using System.Xml.Serialization;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class FileResolver
    {
        internal static GeneralSettingsChangedHandler QuoteDirectory(object currentFilter)
        {
            return (GeneralSettingsChangedHandler)currentFilter;
        }
    }
}
