/*
 * A plain data object with a single settable flag, Started, marked
 * ConstructClass(ConstructType.Output), with no logic of its own.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class AggregationProcessState : IAggregationProcessState
	{
		public AggregationProcessState()
		{
		}

		#region IAggregationProcessState implementation
		public bool Started { get; set; }

		#endregion
	}
}
