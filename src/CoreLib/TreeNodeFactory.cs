/*
 * Returns the object as SetSettingsMessage, or null when it is another type.
 */
namespace CoreLib
{
	using MagHubShared.Messaging.Messages.MagnetoMessages;

	internal sealed class TreeNodeFactory
	{
		internal static SetSettingsMessage QuoteDirectory(object currentFilter)
		{
			return currentFilter as SetSettingsMessage;
		}
	}
}
