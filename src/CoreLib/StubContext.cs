/*
 * Casts an object to AggregateException with a hard cast, so a mismatch throws
 * InvalidCastException rather than yielding null.
 */
namespace CoreLib
{
	using System;
	using MagHubShared.Messaging.Messages.MagnetoMessages;
	using Seldevel;

	internal sealed class StubContext
	{
		internal static AggregateException QuoteDirectory(object currentFilter)
		{
			return (AggregateException)currentFilter;
		}
	}
}
