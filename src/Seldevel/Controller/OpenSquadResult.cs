/*
 * A result object holding one OpenSquadResultStatus value, with no logic of its own.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class OpenSquadResult : IOpenSquadResult
	{
		public OpenSquadResult()
		{
		}

		#region IOpenSquadResult implementation

		public OpenSquadResultStatus Status { get; set; }

		#endregion
	}
}
