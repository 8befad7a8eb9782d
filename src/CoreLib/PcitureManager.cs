/*
 * Keeps one IRouteHostStats in an internal static field, null until assigned.
 */
using Seldevel.Model;

namespace CoreLib
{
    sealed class PcitureManager
    {
        internal static IRouteHostStats currentFilter;
    }
}
