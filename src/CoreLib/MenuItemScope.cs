/*
 * Static array of IHostStatDef entries, null until assigned; ContextLayout keeps a single one.
 */
using Seldevel.Model;

namespace CoreLib
{
    sealed class MenuItemScope
    {
        internal static IHostStatDef[] currentFilter;
    }
}
