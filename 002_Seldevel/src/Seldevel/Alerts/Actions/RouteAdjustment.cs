/*
 * Asks the collector to adjust its route tracing, passing the TraceFullRoute flag and a
 * timestamped comment record that explains the change. Real alerts stamp the comment with the
 * trace date converted to UTC. Test runs use the current UTC clock. This action is not cloud
 * accessible.
 */
using System;
using System.Threading.Tasks;
using Seldevel.Model;
using cl = Collector;
using cn = Seldevel.Common;
using ds = Events2;
using ss = Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	public class RouteAdjustment : AlertAction
	{
		private bool m_traceFullRoute;


		public override string TypeID
		{
			get { return @"com.fenranexllc.seldevel.alert.action.RouteAdjustment"; }
		}

		public override string TypeName
		{
			get { return Strings.Feature_Alerts_Action_RouteAdjustment_TypeName; }
		}


		public override bool CloudAccessible => false;


		/// <summary>
		/// Picks the comment wording from the flag: true gives the full-route text, false gives the
		/// non-full-route text.
		/// </summary>
		private string CommentContent =>
			TraceFullRoute
				? Strings.Feature_Alerts_Action_RouteAdjustment_AddCommentFullRouteTrace
				: Strings.Feature_Alerts_Action_RouteAdjustment_AddCommentNonFullRouteTrace;


		[ss.SettingAttribute(@"true", cn.ProductOS.NotSpecified, true)]
		public bool TraceFullRoute
		{
			get { return m_traceFullRoute; }
			set { m_traceFullRoute = value; }
		}


		public override async Task PerformActionAsync(ds.AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			// Converted so that both paths pass UTC, matching Clock.UtcNow in the test path. A
			// Utc-kind date is left unchanged, while Local and Unspecified dates are converted as
			// local time.
			await ToggleTraceFinalHopAsync(traceEventArgs.TraceDate.ToUniversalTime());
		}


		public override async Task<string> PerformTestAlertAsync()
		{
			var json = new Newtonsoft.Json.Linq.JObject();
			await ToggleTraceFinalHopAsync(global::Utils.Clock.UtcNow);
			json[Strings.Feature_Alerts_Action_RouteAdjustment_TestResult_StatusKey] = Strings.Feature_Alerts_Action_RouteAdjustment_TestResult_StatusValue;
			return json.ToString();
		}

		private async Task ToggleTraceFinalHopAsync(DateTime timestamp)
		{
			// The comment text is the emoji prefix followed by CommentContent.
			await Collector.AdjustRouteAsync(TraceFullRoute, new cl.CommentRecord(timestamp, Strings.Feature_Alerts_Action_RouteAdjustment_Emoji + CommentContent));
		}
	}
}
