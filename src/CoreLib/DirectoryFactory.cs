/*
 * Static sequence of SymbolEditor items, null until assigned.
 */
using System.Collections.Generic;
using MagHubClient;
namespace CoreLib
{
    sealed class DirectoryFactory
    {
        internal static IEnumerable<SymbolEditor> currentFilter;
    }
}
