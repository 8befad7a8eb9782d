/*
 * Carries a collection ID and the IDs of the hosts affected by a route change.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Model
{
	[ConstructClass(ConstructType.Remote)]
	public class RouteChangeEventArgs : IRouteChangeEventArgs
    {
		#region Public Constructors

		public RouteChangeEventArgs()
		{ }

		#endregion Public Constructors

		#region Public Properties

		public string CollectionID { get; set; }

		public int[] HostIDs { get; set; }

		#endregion Public Properties
	}
}
