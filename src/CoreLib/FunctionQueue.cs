/*
 * Direct-casts an object to ConfigSettings, so a mismatched type throws instead of giving null.
 */
using Seldevel.Persistence;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class FunctionQueue
    {
        internal static ConfigSettings QuoteDirectory(object currentFilter)
        {
            return (ConfigSettings)currentFilter;
        }
    }
}
