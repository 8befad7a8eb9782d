/*
 * Event data with a single settable Connected flag, marked ConstructClass(ConstructType.Output),
 * with no logic.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class SentinelConnectionChangedArgs : ISentinelConnectionChangedArgs
	{
		public SentinelConnectionChangedArgs()
		{
		}

		#region ISentinelConnectionChangedArgs implementation

		public bool Connected { get; set; }

		#endregion
	}
}
