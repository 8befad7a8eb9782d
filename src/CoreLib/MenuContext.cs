/*
 * Direct-casts an object to an Action taking a SessionPersistenceMode; null passes through, other
 * types throw.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class MenuContext
    {
        internal static Action<SessionPersistenceMode> QuoteDirectory(object currentFilter)
        {
            return (Action<SessionPersistenceMode>)currentFilter;
        }
    }
}
