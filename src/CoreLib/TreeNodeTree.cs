/*
 * Returns the object as CollectorSettings, or null when it is another type.
 */
namespace CoreLib
{
	using Seldevel.Controller;

	internal sealed class TreeNodeTree
	{
		internal static CollectorSettings QuoteDirectory(object currentFilter)
		{
			return currentFilter as CollectorSettings;
		}
	}

}
