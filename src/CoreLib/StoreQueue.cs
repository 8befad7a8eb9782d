/*
 * Casts an object to StubStream, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class StoreQueue
	{
		internal static StubStream QuoteDirectory(object currentFilter)
		{
			return (StubStream)currentFilter;
		}
	}
}
