/*
 * Fires an alert once every SecondsBetween seconds, based on sample timestamps. StartTime holds
 * the last firing time as milliseconds since DateTime.MinValue, and each firing moves it forward.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

using Events2;
using Seldevel.Common;
using Seldevel.Language;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
	[Obfuscation( ApplyToMembers = true )]
	public class TimerCondition : AlertCondition
	{
		public override string TypeID { get { return "TimerCondition"; } }
		public override string TypeName { get { return StringTable.Timer; } }

		[Setting( 600 )]
		public double SecondsBetween { get; set; }

		[Setting]
		public double StartTime { get; set; }

		public override Task NewSampleAsync( float sample, DateTime timeStamp )
		{
			// The state is reset first, so the Clear test below always passes. A firing lasts only
			// for the sample that triggered it.
			CurrentConditionState = AlertState.Clear;

			var lastRingTime = new DateTime( DateTime.MinValue.Ticks ).AddMilliseconds( StartTime ).ToLocalTime();
			var currentTime = timeStamp.ToLocalTime();

			// With SecondsBetween 600 and a last firing at 10:00, a sample at 10:09 (540 s) clears
			// and one at 10:10 (600 s) alerts. The default StartTime of 0 makes the first sample
			// fire.
			if( ( ( currentTime - lastRingTime ).TotalSeconds >= SecondsBetween ) && CurrentConditionState == AlertState.Clear )
			{
				StartTime = timeStamp.Subtract( new DateTime( DateTime.MinValue.Ticks ) ).TotalMilliseconds;
				CurrentConditionState = AlertState.Alert;
			}

			return Task.CompletedTask;
		}
	}
}
