/*
 * Returns the object as IHostStatDef, or null when it does not implement it.
 */
namespace CoreLib
{
	using Seldevel.Model;

	internal sealed class TextFileAttribute
	{
		internal static IHostStatDef QuoteDirectory(object currentFilter)
		{
			return currentFilter as IHostStatDef;
		}
	}

}
