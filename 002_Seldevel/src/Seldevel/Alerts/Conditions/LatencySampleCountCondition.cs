using System;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Settings;
using System.Reflection;
using CacheEntries;
using Events2;

namespace Seldevel.Alerts.Conditions
{
    // 'Latency-Sample-Count' alert fires when the last X samples are over N samples of 'Y' delay
	[Obfuscation(ApplyToMembers = true)]
	public class LatencySampleCountCondition : AlertCondition
    {
		public override string TypeID => "Latency-Sample-Count"; 
		public override string TypeName => "Latency Sample Count";

		// [1] Check latency samples for last specified number of samples (e.g. 10)
		[Setting(10)]
		public int SamplesToExamine { get; set; }

		// [2] Of the most recent X samples computed in #1 fire an alert if this many samples are over the delay set in #3
		[Setting(5)]
		public int SamplesOver { get; set; }

		// [3] Any values in the most recent samples which are over this limit are counted
		[Setting(100f)]
		public float OverMS { get; set; }

		public override async Task NewSampleAsync(float sample, DateTime timeStamp)
		{
			DateTime lastTimestamp = timeStamp;
            // We've collected 'SamplesToExamine' of latency data which we must load/cache
            // but these will have gaps so we must estimate the timestamp we must go back to accurately
            // by finding 'edges' of the data of distances greater than the ping time between samples
			DateTime firstTimestamp = lastTimestamp - TimeSpan.FromSeconds((SamplesToExamine+1) * Collector.Configuration().Timeout.TotalSeconds);

			// Calculate starting estimated timestamp to load
			var startTimestamp = firstTimestamp;
			if (startTimestamp < (await Collector.GetDataTemporalsAsync()).Start)
			{
				firstTimestamp = (await Collector.GetDataTemporalsAsync()).Start;
			}

            // Aquire data from that estimated temporal
			await Collector.EnsureSampleRangeLoadedAsync(firstTimestamp, lastTimestamp, SamplesToExamine, -1);

			// We exclusive lock the current data to prevent us from beginning a longer
            // process of collecting more samples only to have a previous conditional check complete
			using (await Collector.Profile().LockAsync(TimeoutExecuteText, timeStamp)) {
				// Collect (and maintain) our latency sample total.
                // A state of error or timeout also qualify as 'over' Ms latency
				var sumI = 0;
				var sumAll = 0;

                Sample lastStat = null;
                // Runthrough the requested number of latency samples
				for (int i = Collector.Profile().Store().Count - 1; i >= 0; i--)
				{
					lastStat = Collector.Profile().Store().Samples()[i];
					var stat = lastStat.GetValue(Host);
					if (stat > -1 || FloatComparer.IsOver(stat))
						sumI += 1;

					if (stat > OverMS || FloatComparer.IsOver(stat))
						sumAll += 1;

					// Track how many samples recorded
					if (sumI >= SamplesToExamine)
						break;
				}

                if (lastStat != null && lastStat.Time < firstTimestamp) {
                   // Any additionally recorded data must be deleted as we will not use it (and it will
                   // cause an issue if the more true startTimestamp ever comes back at a later time)
                   Collector.DeleteSamplesThru(lastStat.Time); 
                }

                // Fire an Alert if we found enough misbehaving samples
                CurrentConditionState = sumAll >= SamplesOver ? AlertState.Alert : AlertState.Okay;
			}
		}
	}
}
