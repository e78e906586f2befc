using System;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Settings;
using System.Reflection;
using CacheEntries;
using Events2;

namespace Seldevel.Alerts.Conditions
{
	// 'Latency-Over-Time' alert computes the cumulative amount of time OVER X delay in the most recent T period of time, fire an alert if over N% of the time is over X delay
	[Obfuscation(ApplyToMembers = true)]
	public class LatencyOverTimeCondition : AlertCondition
    {
		public override string TypeID => "Latency-Over-Time";
		public override string TypeName => "Latency Over Time";

		// [1] Check latency samples over the specified number of seconds (e.g. 20)
		[Setting(600)]
		public double SecondsToExamine { get; set; }

		// [2] Any samples over this value are counted
		[Setting(250)]
		public float OverMS { get; set; }

		// [3] Of the total seconds computed in #1 fire an alert if 'PercentOverX' percent of the time is over the delay set in #2
		[Setting(5)]
		public float PercentOver { get; set; }

		public override async Task NewSampleAsync(float sample, DateTime timeStamp)
		{
            var timeSpan = TimeSpan.FromSeconds(SecondsToExamine);
			var lastTimestamp = timeStamp;
			var startTimestamp = lastTimestamp - timeSpan;

			// Calculate a temporal range to load (which will include some slack room just in case events have long pings which eat into the actual time measured)
			var tempSlack = TimeSpan.FromSeconds(30);
			var reqTimeOutBuffer = Collector.Configuration().Timeout; // this is how much data might be consumed to fire one stat event
			var tempSlackLength = TimeSpan.FromSeconds(Math.Max(tempSlack.TotalSeconds, reqTimeOutBuffer.TotalSeconds + 3f)); // and then add a small amount of extra space
			var loadRangeStart = (startTimestamp - tempSlackLength);

			await Collector.EnsureSampleRangeLoadedAsync(loadRangeStart, lastTimestamp, 2, -1);

			// Acquire an exclusive lock on the session data until we are done computing this stat, once we have
			// to wait @SecondsToExamine to collect the data, process it, then fire the alert; we must exclusively
			// lock the session data
			using (await Collector.Profile().LockAsync(TimeoutExecuteText, timeStamp)) {
				TimeSpan overMSSample = TimeSpan.Zero;

				// We compute the total time over 'OverMS' length by summing the latency intervals between samples
				// each of which can take several seconds to drop a fraction of a millisecond. As we sum the
				// total time each sample takes we do not want to over-count the actual largest latency interval
				// that crosses the specified time so we 'snip' it to match the specified span
				for (int i = Collector.Profile().Store().Count - 1; i >= 0; i--)
				{
					var cur = Collector.Profile().Store().Samples()[i];

					// Once we are past the specified time, quit looking
					if (cur.Time < startTimestamp)
						break;

					var span = TimeSpan.Zero;
					// To find the next latency interval we compute the next span from current -> previous
					if (!cur.IsFlagged && i > 0)
						span = cur.Time - Collector.Profile().Store().Samples()[i-1].Time;
					else
						span = cur.Duration;  // might not be the actual gap between packets

					var avg = cur.GetValue(Host);

					// An 'Error' counts as past the designated time as it means we cannot guarentee low-latency for the host
					if (FloatComparer.IsError(avg))
						startTimestamp -= span;
					else
					{
						if (avg > OverMS || FloatComparer.IsOver(avg))
						{
							var todate = cur.Time - startTimestamp;
							if (span > todate)
								span = todate;

							if (span > TimeSpan.Zero)
								overMSSample += span;
						}
					}
				}
				TimeSpan totalOverTime = TimeSpan.FromMilliseconds(timeSpan.TotalMilliseconds * (PercentOver / 100d));

				CurrentConditionState = overMSSample >= totalOverTime ? AlertState.Alert : AlertState.Okay;
			}
		}
	}
}
