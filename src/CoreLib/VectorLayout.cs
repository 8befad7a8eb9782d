/*
 * Casts an object to Action<SentinelDeletedMessage>; null stays null, while any other type throws
 * InvalidCastException.
 */
namespace CoreLib
{
	using System;

	internal sealed class VectorLayout
	{
		internal static Action<MagHubShared.Messaging.Messages.HubMessages.SentinelDeletedMessage> QuoteDirectory(object currentFilter)
		{
			return (Action<MagHubShared.Messaging.Messages.HubMessages.SentinelDeletedMessage>)currentFilter;
		}
	}

}
