/*
 * Event data for a collector status change: the collector's ID, the action, the resulting status,
 * and whether this is its first start.
 */
using System;
using Remoting;
using Seldevel.Common;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.Referenceable )]
	public class CollectorStatusEventArgs : ICollectorStatusEventArgs
	{
		public CollectorStatusEventArgs() : base()
		{
		}

		public string CollectorID
		{
			get;
			set;
		}
		
		public CollectorAction Action
		{
			get;
			set;
		}

		public CollectorStatus NewStatus
		{
			get;
			set;
		}

		public bool FirstTimeStarted
		{
			get;
			set;
		}
	}
}
