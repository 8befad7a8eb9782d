/*
 * Direct-casts an object to an Action taking a SentinelClient; null stays null and a mismatched
 * type throws.
 */
using System;
using Seldevel.Controller;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class ImageInfo
    {
        internal static Action<MagHubClient.SentinelClient> QuoteDirectory(object currentFilter)
        {
            return (Action<MagHubClient.SentinelClient>)currentFilter;
        }
    }
}
