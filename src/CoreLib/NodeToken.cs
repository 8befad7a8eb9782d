/*
 * Returns the object as a Magneto PauseMessage, or null when it is null or of a type that is
 * neither PauseMessage nor derived from it.
 */
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using Seldevel.Controller;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class NodeToken
    {
        internal static MagHubShared.Messaging.Messages.MagnetoMessages.PauseMessage QuoteDirectory(object currentFilter)
        {
            return currentFilter as MagHubShared.Messaging.Messages.MagnetoMessages.PauseMessage;
        }
    }
}
