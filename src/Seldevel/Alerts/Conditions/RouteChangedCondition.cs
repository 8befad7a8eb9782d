/*
 * Flags when a newly seen route contains a hop absent from the previously recorded route,
 * optionally ignoring new hops that fall inside RouteMask. NewSample looks up the sample set at
 * the given timestamp, registers its route, and acts only when that route was newly added.
 * PreviousRoute carries the last recorded route between calls.
 */
using System;
using System.Linq;
using Utils;
using Seldevel.Platform.Common;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
	public class RouteChangedCondition : AlertCondition
	{
		public RouteChangedCondition()
		{
		}

		public override string TypeID
		{
			get { return "routechange"; }
		}

		public override string TypeName
		{
			get { return "Route Changed"; }
		}

		[Setting]
		public string RouteMask { get; set; }

		[MetaUI.MetaSettingIgnore]
		public CoreLib.SolutionConverter PreviousRoute { get; set; }

		protected override void PerformStart()
		{
		}

		protected override void PerformStop()
		{
		}

		public override void NewSample(float sample, DateTime timeStamp)
		{
			// The mask is parsed again on every sample; an empty RouteMask means any new hop
			// counts.
			IPAddressMask mask = null;
			if(!String.IsNullOrEmpty(this.RouteMask))
				mask = IPAddressMask.Parse(this.RouteMask);

			lock (Collector.Entities)
			{
				if (Collector.Entities.SampleSets.TryGetValue(timeStamp, out CoreLib.PackageService pingStat) == false)
					return;

				Collector.Entities.Routes.RegisterForm(pingStat.QuoteDirectory, out bool isAdded);
				// A route that was already registered leaves CurrentConditionState and
				// PreviousRoute as they were.
				if (isAdded == false)
					return;

				if (this.PreviousRoute != null)
				{
					if (this.PreviousRoute != pingStat.QuoteDirectory)
					{
						foreach (var hopIp in pingStat.QuoteDirectory.Hosts)
						{
							if(PreviousRoute.Hosts.Contains(hopIp) == false)
							{
								if(mask != null)
								{
									// A new hop inside the mask yields logMap and the loop moves
									// on to the next hop; the first new hop outside it yields
									// idToken and ends the call.
									CurrentConditionState = mask.Test(hopIp.Value.IPAddress) ? CoreLib.StubScope.logMap : CoreLib.StubScope.idToken;
									if(this.CurrentConditionState == CoreLib.StubScope.idToken)
									{
										this.PreviousRoute = pingStat.QuoteDirectory;
										return;
									}
								}
								else
								{
									this.PreviousRoute = pingStat.QuoteDirectory;
									this.CurrentConditionState = CoreLib.StubScope.idToken;
									return;
								}
							}
						}

						// Reached when every new hop fell inside the mask; PreviousRoute keeps its
						// earlier value on this path.
						this.CurrentConditionState = CoreLib.StubScope.logMap;
					}
					else
					{
						this.CurrentConditionState = CoreLib.StubScope.logMap;
						this.PreviousRoute = pingStat.QuoteDirectory;
					}
				}
				else
				{
					// The first route seen becomes the baseline only and cannot yield idToken.
					this.CurrentConditionState = CoreLib.StubScope.logMap;
					this.PreviousRoute = pingStat.QuoteDirectory;
				}
			}
		}
	}
}
