/*
 * Keeps one IDataPointBuckets in an internal static field, null until assigned.
 */
using Seldevel.Model;

namespace CoreLib
{
    sealed class PluginInvoker
    {
        internal static IDataPointBuckets currentFilter;
    }
}
