/*
 * Returns the object as ExceptionBundleMessageData, or null when it holds another type.
 */
namespace CoreLib
{
	using MagHubShared.Messaging.Messages.SentinelMessages;

	internal sealed class SymbolTable
	{
		internal static ExceptionBundleMessageData QuoteDirectory(object currentFilter)
		{
			return currentFilter as ExceptionBundleMessageData;
		}
	}

}
