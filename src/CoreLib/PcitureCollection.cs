/*
 * Direct-casts an object to an Action taking a ServerConfiguration; null passes through and other
 * types throw.
 */
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class PcitureCollection
    {
        internal static System.Action<Seldevel.Settings.ServerConfiguration> QuoteDirectory(object currentFilter)
        {
            return (System.Action<Seldevel.Settings.ServerConfiguration>)currentFilter;
        }
    }
}
