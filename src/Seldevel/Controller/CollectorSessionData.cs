/*
 * A data object that pairs a collector ID with a session ID as strings, with no validation or
 * logic.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class CollectorSessionData : ICollectorSessionData
	{
		public CollectorSessionData()
		{
		}

		#region ICollectorSessionData implementation

		public string CollectorID { get; set; }

		public string SessionID { get; set; }

		#endregion

	}
}
