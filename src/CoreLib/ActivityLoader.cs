/*
 * Holds one NetworkInterfaceData in a static field shared across the process.
 */
namespace CoreLib
{
	using Seldevel.PacketGenerator;

	internal sealed class ActivityLoader
	{
		internal static NetworkInterfaceData currentFilter;
	}
}
