/*
 * Casts an object to CommandLayout, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class PluginSerializer
	{
		internal static CommandLayout QuoteDirectory(object currentFilter)
		{
			return (CommandLayout)currentFilter;
		}
	}

}
