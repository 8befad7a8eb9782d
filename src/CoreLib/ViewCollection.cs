/*
 * Allocates an IRouteHostStat array of the given length with all elements null; a negative length
 * throws OverflowException.
 */
namespace CoreLib
{
	using Seldevel.Model;

	internal sealed class ViewCollection
	{
		internal static IRouteHostStat[] QuoteDirectory(int currentFilter)
		{
			return new IRouteHostStat[currentFilter];
		}
	}
}
