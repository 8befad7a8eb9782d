/*
 * Returns whether two MagHubConfigUrl values differ, using the != operator available for that
 * type.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;
using MagHubShared;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class LineDictionary
    {
        internal static bool QuoteDirectory(MagHubConfigUrl currentFilter, MagHubConfigUrl logMap)
        {
            return currentFilter != logMap;
        }
    }
}
