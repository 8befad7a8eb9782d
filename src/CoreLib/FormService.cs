/*
 * Returns the object as a Magneto StartMessage, or null if it is null or another type.
 */
namespace CoreLib
{
    internal sealed class FormService
    {
        internal static MagHubShared.Messaging.Messages.MagnetoMessages.StartMessage QuoteDirectory(object currentFilter)
        {
            return currentFilter as MagHubShared.Messaging.Messages.MagnetoMessages.StartMessage;
        }
    }
}
