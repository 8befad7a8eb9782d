/*
 * Casts an object to ServerManager, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class Queue
	{
		internal static ServerManager QuoteDirectory(object currentFilter)
		{
			return (ServerManager)currentFilter;
		}
	}
}
