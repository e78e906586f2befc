/*
 * Raises an alert when a host's quality category, scored by an ObjectHistory over a sliding
 * window, reaches the chosen threshold. The quality definition and the threshold type are pushed
 * into the calculator whenever they change. The start step gives the calculator a collector link.
 * Each sample then loads the needed sample range, adds the sample to the calculator inside a
 * profile transaction, and maps the resulting category to an alert state.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

using DataCollection;
using Events2;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
	[Obfuscation( ApplyToMembers = true )]
	public partial class QualityThresholdCondition : AlertCondition
	{
		public override string TypeID { get { return "QualityThresholdCondition"; } }
		public override string TypeName { get { return Language.StringTable.QualityCondition; } }

		string _thresholdType;
		[Setting( "FAIR" )]
		public string ThresholdType
		{
			get { return _thresholdType; }
			set
			{
				// A value that differs only in letter case is ignored, so the calculator keeps its
				// cached state.
				if( String.Equals( value, _thresholdType, StringComparison.OrdinalIgnoreCase ) )
					return;
				_thresholdType = value;
				scoreCalculator.Invalidate();
			}
		}

		[Setting( 0 )]
		public int QualityDefId { get; set; }

		QualityDefPS _qualityDefPS;
		public QualityDefPS QualityDefPS
		{
			get { return _qualityDefPS; }
			set
			{
				_qualityDefPS = value;
				scoreCalculator.SetQualityDefPS( value );
			}
		}

		protected override Task PerformStartAsync()
		{
			scoreCalculator.CollectorLink = Collector.AcquireTransientCollectorLink();
			return Task.CompletedTask;
		}

		public override async Task NewSampleAsync( float sample, DateTime timeStamp )
		{
			// Samples are ignored until a quality definition has been assigned.
			if( QualityDefPS != null )
			{
				var newUntil = timeStamp;
				// On the first window the start reaches back by the sum of the three durations.
				// For example, 60000 + 5000 + 10000 ms gives a start 75 seconds before the sample.
				var newFrom = scoreCalculator.CurrentWindowStart == DateTime.MinValue
					? newUntil - TimeSpan.FromMilliseconds( QualityDefPS.SampleSizeMsec + QualityDefPS.DropoutSizeMsec + QualityDefPS.IgnoreTimeAfterNoDataMsec )
					: scoreCalculator.CurrentWindowStart;

				await Collector.EnsureSampleRangeLoadedAsync( newFrom, newUntil, 2, -1 );

				using var sql = await Collector.Profile().BeginTransactionAsync( timeStamp );

				scoreCalculator.Add( timeStamp, Collector.Profile().GetRouteCreationMap(), Host );
				switch( scoreCalculator.GetCurrentQuality() )
				{
					case QualityCategoryPS.Fair:
						// A Fair result alerts only for the "FAIR" threshold; any other threshold
						// treats it as clear.
						if( String.Equals( ThresholdType, "FAIR", StringComparison.OrdinalIgnoreCase ) )
							CurrentConditionState = AlertState.Alert;
						else
							CurrentConditionState = AlertState.Clear;
						break;

					case QualityCategoryPS.Poor:
						CurrentConditionState = AlertState.Alert;
						break;

					case QualityCategoryPS.Good:
						CurrentConditionState = AlertState.Clear;
						break;

					case QualityCategoryPS.None:
						// None leaves the previous state unchanged.
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public readonly ObjectHistory scoreCalculator = new ObjectHistory();
	}
}
