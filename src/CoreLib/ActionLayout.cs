/*
 * Holds one MagHubService in a static field shared across the process.
 */
namespace CoreLib
{
	using Seldevel.Controller;

	internal sealed class ActionLayout
	{
		internal static MagHubService currentFilter;
	}
}
