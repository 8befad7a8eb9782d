/*
 * Event data naming a collector, a host ID and that host's IP address when the target host
 * changes.
 */
using System.Net;
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.Referenceable )]
	public class TargetHostChangedArgs : ITargetHostChangedArgs
	{
		public TargetHostChangedArgs() : base()
		{
		}

		public string CollectorID
		{
			get;
			set;
		}

		public int HostID
		{
			get;
			set;
		}

		public IPAddress IPAddress
		{
			get;
			set;
		}
	}
}
