/*
 * Decides this alert condition by counting how many of the most recent latency samples exceed
 * OverMS or are failures. NewSample tops up the loaded samples when fewer than SamplesToExamine
 * are present, scans newest first until SamplesToExamine samples have been counted, and sets
 * idToken when at least SamplesOver were over, else logMap.
 */
using System;
using System.Linq;
using Seldevel.Common;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
	public class LatencySampleCountCondition : AlertCondition
	{
		public LatencySampleCountCondition() { }

		public override string TypeID
		{
			get { return "latencycount"; }
		}

		public override string TypeName
		{
			get { return "Latency - Number of Samples Over"; }
		}

		[Setting(10, ProductOS.NotSpecified, true)]
		public int SamplesToExamine { get; set; }

		[Setting(5, ProductOS.NotSpecified, true)]
		public int SamplesOver { get; set; }

		[Setting(100f, ProductOS.NotSpecified, true)]
		public float OverMS { get; set; }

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
				DateTime earliestSampleTime = Collector.GetDataTemporals().Start;

				var now = DateTime.UtcNow;

				// Loads more only when the collector's data reaches back before DatimeCurrent,
				// taking the five minutes before it up to the current UTC time.
				if (Collector.Entities.SampleSets.Count < this.SamplesToExamine)
				{
					if (earliestSampleTime < Collector.Entities.DatimeCurrent)
						Collector.EnsureSampleRangeLoaded(Collector.Entities.DatimeCurrent.Subtract(TimeSpan.FromMinutes(5)), now, this.SamplesToExamine);
				}

				var samplesChecked = 0;
				var samplesOver = 0;

				// Samples of zero or below that are not failures are passed over without counting.
				// Count forces the lazy TakeWhile to run, and it stops right after the sample that
				// brings samplesChecked to the limit. With the defaults of 10 and 5, five samples
				// over 100 ms among the last ten counted gives idToken.
				Collector.Entities.SampleSets.Reverse().TakeWhile(s =>
				{
					var latency = s.Value.PublishAssembly(this.Host);
					if (latency > 0f || (latency == LatencyResult.LatencyFailure))
						samplesChecked++;

					if (latency > this.OverMS || (latency == LatencyResult.LatencyFailure))
						samplesOver++;

					return (samplesChecked < this.SamplesToExamine);
				}).Count();

				CurrentConditionState = samplesOver >= SamplesOver ? CoreLib.StubScope.idToken :CoreLib.StubScope.logMap;
			}
		}
	}
}
