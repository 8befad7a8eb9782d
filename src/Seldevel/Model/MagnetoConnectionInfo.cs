/*
 * Carries a connection state, a count of open sessions and the last connection error message as
 * settable values with a parameterless constructor.
 */
using MagHubClient;
using Remoting;
using Utils;
using Seldevel.Controller;

namespace Seldevel.Model
{
	[ConstructClass(ConstructType.Remote)]
	public class MagnetoConnectionInfo : IMagnetoConnectionInfo
	{
		#region Public Constructors

		public MagnetoConnectionInfo()
		{ }

		#endregion Public Constructors

		#region Public Properties

		public MagHubClientConnectionState ConnectionState { get; set; }

		public int OpenMagnetoSessions { get; set; }

		public string LastConnectionErrorMessage { get; set; }
		#endregion
	}
}
