/*
 * Returns the object as HostMessageData, or null when it is another type.
 */
namespace CoreLib
{
	using MagHubShared.Messaging.Messages.SentinelMessages;

	internal sealed class ResourceToken
	{
		internal static HostMessageData QuoteDirectory(object currentFilter)
		{
			return currentFilter as HostMessageData;
		}
	}
}
