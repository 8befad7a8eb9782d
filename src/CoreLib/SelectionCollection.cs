/*
 * Returns true when two ControlElementPosition values differ under that type's != operator.
 */
namespace CoreLib
{

	using Seldevel.ScriptedDOMPage;

	internal sealed class SelectionCollection
	{
		internal static bool QuoteDirectory(ControlElementPosition currentFilter, ControlElementPosition logMap)
		{
			return currentFilter != logMap;
		}
	}
}
