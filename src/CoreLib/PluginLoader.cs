/*
 * Clears the referenced nullable CollectorStatus so that it holds no value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    #pragma warning disable MA0016
    internal sealed class PluginLoader
    {
        internal static void QuoteDirectory(ref System.Nullable<Seldevel.Controller.CollectorStatus> currentFilter)
        {
            currentFilter = default;
        }
    }
}
