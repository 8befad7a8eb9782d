/*
 * Keeps one IHostEvents in an internal static field, null until assigned.
 */
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    sealed class LineEventArgs
    {
        internal static Seldevel.Controller.IHostEvents currentFilter;
    }
}
