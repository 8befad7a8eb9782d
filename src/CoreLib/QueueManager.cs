/*
 * Returns the object as a CloseMessage, or null when it is another type.
 */
namespace CoreLib
{
	using MagHubShared.Messaging.Messages.MagnetoMessages;

	internal sealed class QueueManager
	{
		internal static CloseMessage QuoteDirectory(object currentFilter)
		{
			return currentFilter as CloseMessage;
		}
	}

}
