/*
 * Returns a CommentMessageData array's length as nuint; a null array throws
 * NullReferenceException.
 */
namespace CoreLib
{

	using MagHubShared.Messaging.Messages.SentinelMessages;

	internal sealed class ProjectToken
	{
		internal static nuint QuoteDirectory(CommentMessageData[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}

}
