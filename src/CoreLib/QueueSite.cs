/*
 * Returns the object as object[], or null otherwise; a string[] also qualifies through array
 * covariance.
 */
namespace CoreLib
{
	using System;
	using MagHubShared.Messaging.Messages.HubMessages;

	internal sealed class QueueSite
	{
		internal static object[] QuoteDirectory(object currentFilter)
		{
			return currentFilter as Object[];
		}
	}

}
