/*
 * Event data with a single settable Connected flag, marked ConstructClass(ConstructType.Output),
 * with no logic.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class MagnetoConnectionChangedArgs : IMagnetoConnectionChangedArgs
	{
		public MagnetoConnectionChangedArgs()
		{
		}

		#region IMagnetoConnectionChangedArgs implementation

		public bool Connected { get; set; }

		#endregion

	}
}
