/*
 * Direct-casts an object to an Action taking a BetaEndedMessage; null passes through and other
 * types throw.
 */
using System;
using System.Runtime.CompilerServices;
using MagHubShared.Messaging.Messages.HubMessages;

namespace CoreLib
{
    internal sealed class GroupLayout
    {
        internal static Action<BetaEndedMessage> QuoteDirectory(object currentFilter)
        {
            return (Action<BetaEndedMessage>)currentFilter;
        }
    }
}
