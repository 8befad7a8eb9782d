/*
 * Holds one IHostStatDef in an assembly-wide static field, null until assigned.
 */
using Seldevel.Model;
using MetaUI;

namespace CoreLib
{
    sealed class ContextLayout
    {
        internal static IHostStatDef currentFilter;
    }
}
