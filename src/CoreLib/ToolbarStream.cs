/*
 * Casts an object to EmulatorTree, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class ToolbarStream
	{
		internal static EmulatorTree QuoteDirectory(object currentFilter)
		{
			return (EmulatorTree) currentFilter;
		}
	}
}
