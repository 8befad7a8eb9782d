/*
 * Returns the object as ControlElementSize, or null when it is another type.
 */
namespace CoreLib
{
	using Seldevel.ScriptedDOMPage;

	internal sealed class SolutionContext
	{
		internal static ControlElementSize QuoteDirectory(object currentFilter)
		{
			return currentFilter as ControlElementSize;
		}
	}
}
