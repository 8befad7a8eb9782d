/*
 * Direct-casts an object to an Action taking an IconSite; null stays null and other types throw.
 */
using System;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Remoting;

namespace CoreLib
{
    internal sealed class NetworkStack
    {
        internal static Action<IconSite> QuoteDirectory(object currentFilter)
        {
            return (Action<IconSite>)currentFilter;
        }
    }
}
