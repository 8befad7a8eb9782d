/*
 * Event data that names a sentinel by its string unique ID and carries its new IsOnline value.
 * Both properties are plain settable properties.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class MagnetoSentinelOnlineStatusChangedArgs : IMagnetoSentinelOnlineStatusChangedArgs
	{
		public MagnetoSentinelOnlineStatusChangedArgs()
		{
		}

		#region IMagnetoSentinelOnlineStatusChangedArgs implementation

		public string SentinelUniqueID { get; set; }

		public bool IsOnline { get; set; }

		#endregion

	}
}
