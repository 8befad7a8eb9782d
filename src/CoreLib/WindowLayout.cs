/*
 * Casts an object to ClientLoader, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	using System.Net.Sockets;

	internal sealed class WindowLayout
	{
		internal static ClientLoader QuoteDirectory(object currentFilter)
		{
			return (ClientLoader)currentFilter;
		}
	}
}
