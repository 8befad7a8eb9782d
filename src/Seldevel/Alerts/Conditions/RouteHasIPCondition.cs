/*
 * Flags a newly registered route when any hop equals UserEnteredIP or, when AlertIPMask is set,
 * falls inside that mask. Routes already registered leave CurrentConditionState unchanged.
 */
using System;
using System.Linq;
using System.Net;
using Utils;
using Seldevel.Common;
using Seldevel.Platform.Common;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
	public class RouteHasIPCondition : AlertCondition
	{
		public RouteHasIPCondition()
		{
		}

		public override string TypeID
		{
			get { return "routecontains"; }
		}

		public override string TypeName
		{
			get { return "Route Contains IP Address"; }
		}

		[Setting("203.0.113.10", ProductOS.NotSpecified, true)]
		public string UserEnteredIP { get; set; }

		[Setting]
		public string AlertIPMask { get; set; }

		protected override void PerformStart()
		{
		}

		protected override void PerformStop()
		{
		}

		public override void NewSample(float sample, DateTime timeStamp)
		{
			// Both settings are parsed on each sample, so an unparsable UserEnteredIP makes
			// IPAddress.Parse throw before any sample is looked at.
			var IPForAlert = IPAddress.Parse(UserEnteredIP);

			IPAddressMask mask = null;
			if (!String.IsNullOrEmpty(this.AlertIPMask))
				mask = IPAddressMask.Parse(this.AlertIPMask);

			lock (Collector.Entities)
			{
				if (Collector.Entities.SampleSets.TryGetValue(timeStamp, out CoreLib.PackageService pingStat) == false)
					return;

				var route = Collector.Entities.Routes.RegisterForm(pingStat.QuoteDirectory, out bool isAdded);
				if (isAdded)
				{
					if (mask != null)
					{
						CurrentConditionState = pingStat.QuoteDirectory.Hosts.Any(s => mask.Test(s.Value.IPAddress) ||
								s.Value.IPAddress.Equals(IPForAlert)) ? CoreLib.StubScope.idToken : CoreLib.StubScope.logMap;
					}
					else
					{
						// Without a mask the hop comparison goes through CommonDB.IPAddressEquals,
						// whereas the masked branch above uses IPAddress.Equals.
						CurrentConditionState = pingStat.QuoteDirectory.Hosts.Any(s =>
							CommonDB.IPAddressEquals(s.Value.IPAddress, IPForAlert)) ? CoreLib.StubScope.idToken : CoreLib.StubScope.logMap;
					}
				}
			}

		}
	}
}
