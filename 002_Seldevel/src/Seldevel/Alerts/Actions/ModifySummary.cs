/*
 * Adds the alert's host to, or removes it from, a summary looked up by its unique ID, with the
 * AddToSummary setting choosing which. PerformActionAsync first sets a result description, then
 * runs DoAddOrRemoveAsync with the collector ID and host ID. A ModifySummaryException's message
 * replaces that description, and any other exception goes to TriggerContextException.
 * PerformTestAlertAsync makes the same change without catching anything, then looks up the summary
 * again to build a JSON status.
 */
using System;
using System.Threading.Tasks;
using Seldevel.Model;
using cn = Seldevel.Common;
using ds = Events2;
using ss = Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	public class ModifySummary : AlertAction
	{
		private bool m_addToSummary;
		private string m_summaryID;


		public override string TypeID
		{
			get { return @"com.fenranexllc.seldevel.alert.action.ModifySummary"; }
		}

		public override string TypeName
		{
			get { return Strings.Feature_Alerts_Action_ModifySummary_TypeName; }
		}

		[ss.SettingAttribute(@"true", cn.ProductOS.NotSpecified, true)]
		public bool AddToSummary
		{
			get { return m_addToSummary; }
			set { m_addToSummary = value; }
		}

		[ss.Setting]
		public string SummaryID
		{
			get { return m_summaryID; }
			set { m_summaryID = value; }
		}


		public override bool CloudAccessible => true;


		public override async Task PerformActionAsync(ds.AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			// Set before the attempt, so it is the result text on success: with AddToSummary false
			// it reads as the removing text, then the "to" text, then SummaryID.
			LastPerformResultDescription =
				(AddToSummary ? Strings.Feature_Alerts_Action_ModifySummary_Adding : Strings.Feature_Alerts_Action_ModifySummary_Removing) +
				Strings.Feature_Alerts_Action_ModifySummary_To + SummaryID;

			try
			{
				await DoAddOrRemoveAsync(Collector.CollectorID, Host.HostID);
			}
			catch (ModifySummaryException ex)
			{
				// Expected failures, such as an empty or unknown SummaryID, become the visible
				// result instead of being raised.
				LastPerformResultDescription = ex.Message;
			}
			catch (Exception ex)
			{
				TriggerContextException(ex);
			}
		}

		private async Task DoAddOrRemoveAsync(string collectorID, int hostID)
		{
			// A null or empty ID is rejected before any lookup is tried.
			if (string.IsNullOrEmpty(SummaryID))
			{
				throw new ModifySummaryException(Strings.Feature_Alerts_Action_ModifySummary_Error_SummaryNotSpecified);
			}

			var summary = PingServer.FindSummaryByUniqueID(SummaryID);
			if (summary == null)
			{
				throw new ModifySummaryException(Strings.Feature_Alerts_Action_ModifySummary_Error_SummaryNotFound1 + SummaryID + Strings.Feature_Alerts_Action_ModifySummary_Error_SummaryNotFound2);
			}

			if (AddToSummary)
			{
				await summary.AddHostAsync(collectorID, hostID);
			}
			else
			{
				await summary.RemoveHostAsync(collectorID, hostID);
			}
		}


		public override async Task<string> PerformTestAlertAsync()
		{
			var json = new Newtonsoft.Json.Linq.JObject();
			// No exceptions are caught here, so a missing summary or a failed add or remove
			// reaches the caller of the test.
			await DoAddOrRemoveAsync(Collector.CollectorID, Host.HostID);

			// This second lookup only supplies the summary name for the status text.
			// DoAddOrRemoveAsync has already thrown if the ID was not found.
			var summary = PingServer.FindSummaryByUniqueID(SummaryID);
			json[Strings.Feature_Alerts_Action_ModifySummary_JsonStatusKey] =
				Strings.Feature_Alerts_Action_ModifySummary_HostHas +
				(AddToSummary
					? Strings.Feature_Alerts_Action_ModifySummary_HostIsNowInSummary
					: Strings.Feature_Alerts_Action_ModifySummary_HostIsNoLongerInSummary) +
				Strings.Feature_Alerts_Action_ModifySummary_TheSummary + summary.Name;

			return json.ToString();
		}
	}
}
