/*
 * Event data carrying a message text and a Disable flag, exposed as settable properties with no
 * logic.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class MaghubBetaMessageReceivedArgs : IMaghubBetaMessageReceivedArgs
	{
		public MaghubBetaMessageReceivedArgs()
		{
		}

		#region IMaghubBetaMessageReceivedArgs implementation

		public string Message { get; set; }

		public bool Disable { get; set; }

		#endregion

	}
}
