/*
 * Casts an object to ClientQueue, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class ReferenceStack
	{
		internal static ClientQueue QuoteDirectory(object currentFilter)
		{
			return (ClientQueue)currentFilter;
		}
	}
}
