/*
 * Returns the object as MetaSettings, or null when it is another type.
 */
namespace CoreLib
{
	using MetaUI;

	internal sealed class ResourceScope
	{
		internal static MetaSettings QuoteDirectory(object currentFilter)
		{
			return currentFilter as MetaSettings;
		}
	}
}
