/*
 * Event data telling subscribers whether the host with the given ID now has an alert, marked
 * Referenceable for remoting.
 */
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Common;
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.Referenceable )]
	public class HostHasAlertChangedArgs : IHostHasAlertChangedArgs
	{
		public HostHasAlertChangedArgs() : base()
		{
		}

		public int HostID
		{
			get;
			set;
		}
		
		public bool HasAlert
		{
			get;
			set;
		}
	}
}
