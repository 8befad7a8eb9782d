/*
 * Direct-casts an object to an Action taking a StreamConnectionResult; null stays null and a
 * mismatch throws.
 */
using System;
using MagHubShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Utils;

namespace CoreLib 
{
    internal sealed class MenuItemSettings
    {
        internal static Action<StreamConnectionResult> QuoteDirectory(object currentFilter)
        {
            return (Action<StreamConnectionResult>)currentFilter;
        }
    }
}
