/*
 * Event data giving a collector's string ID and its new trace interval as a TimeSpan, with no
 * validation.
 */
using System;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class TraceIntervalChangedArgs : ITraceIntervalChangedArgs
	{
		public TraceIntervalChangedArgs()
		{
		}

		#region ITraceIntervalChangedArgs implementation

		public string CollectorID { get; set; }

		public TimeSpan Interval { get; set; }

		#endregion
	}
}
