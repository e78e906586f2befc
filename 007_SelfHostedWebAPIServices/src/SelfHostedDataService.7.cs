/*
 * Handles two operations for the web interface. GetPage parses optional JSON request and state
 * strings into dynamic objects and adds a collector metric to each listed node. It also copies the
 * first node under a separate key and wraps any edited settings, then passes one screen request to
 * the ping server service. AddSummary creates a named summary and reloads it by an identifier
 * built from its file name. It then returns it as a DTO with target count and edit permission.
 */
using Identifiers;
using Newtonsoft.Json;
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Text;

namespace SelfHostedWebAPI.Services
{
	public partial class SelfHostedDataService : IWebDataService
	{
		public async Task<ScreenService.IScreenResponse> GetPage(
		string requestParams,
		string workingState,
		string editableSettings,
		string screenName
		)
		{
			// A null string gives an empty expando, so the request always carries an object.
			dynamic requestData = requestParams == null ?
				new ExpandoObject() : JsonConvert.DeserializeObject<ExpandoObject>(requestParams);

			dynamic wData = workingState == null ?
				new ExpandoObject() : JsonConvert.DeserializeObject<ExpandoObject>(workingState);

			// Extend VisualNodeObject data - only if needed
			if (((IDictionary<String, Object>)wData).ContainsKey("VisualNodeObject"))
			{
				// The block runs only when at least one node is listed; after the loop the first
				// node is also stored under a separate working-state key.
				if (wData.VisualNodeObject.Count > 0)
				{
					foreach (var nodeSummary in wData.VisualNodeObject)
					{
						if (!String.IsNullOrEmpty(nodeSummary.IDString))
						{
							// Only identifiers that split into exactly two parts are extended; the
							// second part must parse as an integer, or int.Parse throws.
							var values = ((string)nodeSummary.IDString).Split(new string[] { StringTable.GetString45() }, StringSplitOptions.None);
							if (values.Length == 2)
							{
								((IDictionary<String, Object>)nodeSummary)[StringTable.GetString114()] = int.Parse(values[1]);
								var summaryMetric = await _selfHostedPingServerService.GetVMforCollector(values[0]);
								nodeSummary.VisualMetric = summaryMetric.AsVisualMetric();
							}
						}
					}

					((IDictionary<String, Object>)wData)[StringTable.GetString116()] = wData.VisualNodeObject[0];
				}
			}

			// If a page has changed datastructure then post back the editable structure
			MetaUI.MetaSettings meta = null;
			// A null or empty string leaves meta null, so no editable structure is sent.
			if (!String.IsNullOrEmpty(editableSettings))
			{
				meta = new MetaUI.MetaSettings();
				meta.Root = JsonConvert.DeserializeObject<MetaUI.MetaSetting>(editableSettings);
			}

			var sreq = new ScreenService.ScreenRequest()
			{
				Page = screenName,
				RequestParams = requestData,
				WorkingStateData = wData,
				EditableSettings = meta,
				ClientPlatform = StringTable.GetString117(),
			};

			var result = _selfHostedPingServerService.GetPage(sreq);
			return result;
		}

		public async Task<SharedWebAPI.Models.SummaryDTO> AddSummary(string name)
		{
			var newView = await _selfHostedPingServerService.CreateNewSummaryAsyc(name);

			// The identifier is a fixed prefix plus the encoded file name of the new summary, and
			// it is used to fetch that summary back.
			var uniqueID = StringTable.GetString28() + IdCodec.Encode(newView.FILENAME);
			var view = await _selfHostedPingServerService.GetSummary(uniqueID);

			var summaryDto = new SharedWebAPI.Models.SummaryDTO()
			{
				Name = view.Name,
				CanClose = true,
				TargetCount = view.Summaries.Count(),
				CanChangeTargets = true,
				IsAllTargets = view.IsAllTargets,
				UniqueID = uniqueID,
			};

			// With no current-user service, every new summary is marked editable.
			if (_currentUserService != null)
			{
				summaryDto.Editable = await _currentUserService.HasSummaryManagementClaim();
			}
			else
			{
				summaryDto.Editable = true;
			}

			return summaryDto;
		}
	}
}
