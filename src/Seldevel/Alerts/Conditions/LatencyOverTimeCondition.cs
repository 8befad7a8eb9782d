/*
 * Decides this alert condition from how much of a trailing time window was spent in slow or failed
 * latency samples. NewSample loads the window ending at the sample's timestamp, walks the
 * collector's sample sets newest first, and sums the time covered by each sample above OverMS or
 * equal to LatencyFailure. It sets CurrentConditionState to idToken when that sum exceeds
 * PercentOver percent of the window, else logMap. All reads happen under a lock on
 * Collector.Entities.
 */
using System;
using Seldevel.Common;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
	public class LatencyOverTimeCondition : AlertCondition
	{
		public LatencyOverTimeCondition()
		{
		}

		public override string TypeID
		{
			get { return "latencyovertime"; }
		}

		public override string TypeName
		{
			get { return "Latency - Percent Over Window"; }
		}

		[Setting(600, ProductOS.NotSpecified, true)]
		public double SecondsToExamine { get; set; }

		[Setting(250, ProductOS.NotSpecified, true)]
		public float OverMS { get; set; }

		[Setting(5, ProductOS.NotSpecified, true)]
		public float PercentOver { get; set; }

		protected override void PerformStart()
		{
		}

		protected override void PerformStop()
		{
		}

		public override void NewSample(float sample, DateTime timeStamp)
		{
			lock (Collector.Entities)
			{
				var examineSpan = TimeSpan.FromSeconds(SecondsToExamine);

				var now = timeStamp;
				var examineStart = now.Subtract(examineSpan);

				Collector.EnsureSampleRangeLoaded(examineStart, now, 2);

				var examined = TimeSpan.Zero;
				var count = 0;
				// Walks from the last entry backwards and stops at the first sample older than the
				// window start, so entries are taken to be in ascending time order.
				for (var index = Collector.Entities.SampleSets.Count - 1; index >= 0; index--)
				{
					count++;
					var sampleSet = Collector.Entities.SampleSets.Values[index];
					if (sampleSet.TraceDatime < examineStart)
						break;

					var sampleService = sampleSet.PublishAssembly(Host);

					if (sampleService <= OverMS && sampleService != LatencyResult.LatencyFailure)
						continue;

					// A sample's share is the gap back to the previous sample, or its own
					// TraceInterval when it starts a trace or has no predecessor.
					var interval = TimeSpan.Zero;
					if (sampleSet.IsStartTrace || (index == 0))
						interval = sampleSet.TraceInterval;
					else
					{
						var previousSample = Collector.Entities.SampleSets.Values[index - 1];
						interval = sampleSet.TraceDatime.Subtract(previousSample.TraceDatime);
					}

					// Clamps the share to the part inside the window: a sample 10 s after the
					// window start with a 60 s gap counts 10 s, while a negative gap is skipped.
					TimeSpan sampleValidTimeSpan = sampleSet.TraceDatime.Subtract(examineStart);
					if (interval > sampleValidTimeSpan)
						interval = sampleValidTimeSpan;
					else if (interval.Ticks < 0)
						continue;

					examined += interval;
				}

				// With the defaults of 600 seconds and 5 percent this is 30 seconds, so 31 seconds
				// of slow samples gives idToken and exactly 30 gives logMap.
				var overTime = TimeSpan.FromMilliseconds(examineSpan.TotalMilliseconds * (PercentOver / 100d));

				CurrentConditionState = examined > overTime ? CoreLib.StubScope.idToken : CoreLib.StubScope.logMap;
			}
		}
	}
}
