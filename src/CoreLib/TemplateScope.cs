/*
 * Returns an LndDeviceData array's length as nuint, so three elements give 3; a null array throws
 * NullReferenceException.
 */
namespace CoreLib
{
	using System;
	using MagHubShared.Messaging.Messages.SentinelMessages;

	internal sealed class TemplateScope
	{
		internal static nuint QuoteDirectory(LndDeviceData[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}

}
