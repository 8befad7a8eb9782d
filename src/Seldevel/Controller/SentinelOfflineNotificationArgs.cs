/*
 * Event data for a sentinel going offline. It carries the sentinel and session IDs, a message, and
 * whether the sentinel was configured.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class SentinelOfflineNotificationArgs : ISentinelOfflineNotificationArgs
	{
		public SentinelOfflineNotificationArgs()
		{
		}

		#region ISentinelOfflineNotificationArgs implementation

		public long SentinelID { get; set; }

		public long SessionID { get; set; }

		public string Message { get; set; }

		public bool IsConfigured { get; set; }

		#endregion

	}
}
