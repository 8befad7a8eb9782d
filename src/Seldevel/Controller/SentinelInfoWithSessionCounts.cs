/*
 * Pairs a ClientSentinelInfo with two session counts, all sessions and associated sessions.
 * Nothing checks that the counts are consistent.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class SentinelInfoWithSessionCounts : ISentinelInfoWithSessionCounts
	{
		public SentinelInfoWithSessionCounts()
		{
		}

		#region ISentinelInfoWithSessionCounts implementation

		public int AllSessions { get; set; }

		public int AssociatedSessions { get; set; }

		/// <summary>
		/// This stores a reference to the object, so callers that need an independent copy can call
		/// Clone on it.
		/// </summary>
		public ClientSentinelInfo Info { get; set; }

		#endregion
	}
}
