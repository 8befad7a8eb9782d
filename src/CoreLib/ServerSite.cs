/*
 * Casts an object to TreeNodeConverter, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	using MagHubShared.Messaging.Messages.SentinelMessages;

	internal sealed class ServerSite
	{
		internal static TreeNodeConverter QuoteDirectory(object currentFilter)
		{
			return (TreeNodeConverter)currentFilter;
		}
	}

}
