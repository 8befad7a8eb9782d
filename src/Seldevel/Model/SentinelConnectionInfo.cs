/*
 * Carries a connection state, a count of open sessions and the last connection error message as
 * settable values with a parameterless constructor.
 */
using Remoting;
using MagHubClient;
using Utils;
using Seldevel.Controller;

namespace Seldevel.Model
{
	[ConstructClass(ConstructType.Remote)]
	public class SentinelConnectionInfo : ISentinelConnectionInfo
	{
		#region Public Constructors

		public SentinelConnectionInfo()
		{ }

		#endregion Public Constructors

		#region Public Properties

		public MagHubClientConnectionState ConnectionState { get; set; }

		public int OpenSentinelSessions { get; set; }

		public string LastConnectionErrorMessage { get; set; }
		#endregion
	}
}
