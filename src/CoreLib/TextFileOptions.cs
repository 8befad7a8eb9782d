/*
 * Casts an object to the ActionInvoker delegate; null stays null, and other types throw
 * InvalidCastException.
 */
namespace CoreLib
{
	using System.Net.NetworkInformation;

	internal sealed class TextFileOptions
	{
		internal static ActionInvoker QuoteDirectory(object currentFilter)
		{
			return (ActionInvoker)currentFilter;
		}
	}

}
