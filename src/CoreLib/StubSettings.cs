/*
 * Returns true when two ControlElementPosition values are equal under that type's == operator.
 */
namespace CoreLib
{
	using Seldevel.ScriptedDOMPage;

	internal sealed class StubSettings
	{
		internal static bool QuoteDirectory(ControlElementPosition currentFilter, ControlElementPosition logMap)
		{
			return currentFilter == logMap;
		}
	}
}
