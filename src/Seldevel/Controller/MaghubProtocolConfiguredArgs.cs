/*
 * Event data with one settable flag, SelfConfiguredMagneto, and no logic, marked
 * ConstructClass(ConstructType.Output).
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class MaghubProtocolConfiguredArgs : IMaghubProtocolConfiguredArgs
	{
		public MaghubProtocolConfiguredArgs()
		{
		}

		#region IMaghubProtocolConfiguredArgs implementation

		public bool SelfConfiguredMagneto { get; set; }

		#endregion

	}
}
