/*
 * Holds one BufferBlock of SsdpDevice in a static field shared process-wide.
 */
namespace CoreLib
{
	using System.Net.NetworkInformation;
	using System.Threading.Tasks.Dataflow;
	using SsdpRadar;

	internal sealed class ActionToken
	{
		internal static BufferBlock<SsdpDevice> currentFilter;
	}
}
