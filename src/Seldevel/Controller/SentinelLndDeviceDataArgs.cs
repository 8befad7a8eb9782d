/*
 * Event data describing one device found for a sentinel. It holds the IP, MAC address and vendor,
 * hostname, response latency, and arrays of discovery protocols and descriptions.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class SentinelLndDeviceDataArgs : ISentinelLndDeviceDataArgs
	{
		public SentinelLndDeviceDataArgs()
		{
		}

		#region ISentinelLndDeviceDataArgs implementation

		public long SentinelID { get; set; }

		public string IP { get; set; }

		public string MacVendorInfo { get; set; }

		public string MacAddress { get; set; }

		public float ResponseLatency { get; set; }

		/// <summary>
		/// The arrays are stored by reference with no null check, so code that reads them must
		/// handle null.
		/// </summary>
		public string[] DiscoveryProtocols { get; set; }

		public string[] Descriptions { get; set; }

		public string Hostname { get; set; }

		#endregion

	}
}
