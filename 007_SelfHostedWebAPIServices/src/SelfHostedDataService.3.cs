/*
 * Builds the rows and header details for a trace graph list from a list type, an identifier and
 * row requests. A live-share identifier of the form id/password is first resolved through its
 * stored link into a summary, an agent summary or a single target, and the link's display snapshot
 * is kept for the reply. A single request with no ID is then expanded into one request per
 * collector, stored session or host, depending on that resolved type. Each request becomes a row
 * built from its collector's trace stats, and the result is finished with list details and latency
 * thresholds from the matching display settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Common;
using Targets;
using Builders;
using Identifiers;
using Resolvers;
using Text;
using Utils;
using ScreenResources;
using SelfHostedWebMigrations;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System.Diagnostics.CodeAnalysis;
using SharedWebAPI.Security;
using ReferencedWebMigrations.Models;
using MagHubShared;

namespace SelfHostedWebAPI.Services
{
	public partial class SelfHostedDataService : IWebDataService
	{
		/// <summary>
		/// resolvedListType starts equal to listType and changes only when a live-share link is
		/// resolved; later steps branch on one or the other.
		/// </summary>
		public async Task<TraceGraphRowsDTO> UpdateDisplayRows( string[] columnNames, ListType listType, string uniqueID, IRowUpdateRequest[] requests, CancellationToken cancelToken )
		{
			ISummary? summary = null;
			SentinelDTO? agent = null;
			ICollector? targetCollector = null;
			string? displaySnapshotJson = null;

			// Loaded once up front because both the live-share path and the agent summary path
			// search it by UniqueID.
			SentinelDTO[] agents = await GetAgentsListWithDetails();
			ListType resolvedListType = listType;

			if ( listType == ListType.LiveShareList && _context is not null )
			{
				// Anything other than exactly two slash-separated parts leaves the type as
				// LiveShareList, which the check below answers with an empty result.
				string[] split = uniqueID.Split( '/' );

				if ( split.Length == 2 )
				{
					string liveShareID = split[ 0 ];
					string liveSharePW = split[ 1 ];

					// The share ID and the password must both match the same link row; no match
					// returns an empty result rather than throwing.
					LiveShareLink link = await _context.LiveShareLinks.FirstOrDefaultAsync( s => s.ShareId == liveShareID && s.SecurePW == liveSharePW, cancelToken );

					if ( link is null )
						return ( new TraceGraphRowsDTO() );

					uniqueID = link.SummaryID;

					// explicitly override user display settings
					displaySnapshotJson = link.DisplaySnapshotJson;

					// In some cases, link.SummaryID can be an agent's UniqueID, so convert and look it up
					ParsedSummaryId parsedId = default;

					// An ID that doesn't parse as a summary ID is treated as a collector session
					// ID, that is, a single target.
					if ( ParsedSummaryId.TryParse( link.SummaryID, ref parsedId ) )
					{
						if ( parsedId.GetSummaryFormat() == SummaryFormat.Summary )
						{
							resolvedListType = ListType.Summary;
						}
						else
						{
							agent = agents.FirstOrDefault( a => a.UniqueID == parsedId.UniqueID );

							if ( agent is null )
								return ( new TraceGraphRowsDTO() );

							resolvedListType = ListType.AgentSummary;
						}
					}
					else
					{
						resolvedListType = ListType.Target;
					}
				}
			}

			// Reached only for a live-share request when there is no context or the ID isn't two
			// parts.
			if ( resolvedListType == ListType.LiveShareList )
				return ( new TraceGraphRowsDTO() );

			if ( resolvedListType == ListType.Summary )
			{
				// IGNORE display settings for the UI managed summary link
				string localID = IdCodec.GetLocalIDFromRemote( uniqueID.Remove( 0, 4 ) );
				// The local ID is decoded from uniqueID with its first four characters removed; an
				// unknown summary throws instead of returning empty.
				summary = _selfHostedPingServerService.FindSummaryByUniqueID( localID );

				if ( summary is null )
					throw new Exception( "GetDisplayRows: ListType.Summary couldn't find sessions for:" + uniqueID + StringTable.GetString92() );
			}
			else if ( resolvedListType == ListType.AgentSummary )
			{
				ParsedSummaryId webSummaryId = ParsedSummaryId.Parse( uniqueID );
				agent = agents.FirstOrDefault( b => b.UniqueID == webSummaryId.UniqueID );

				if ( agent is null )
					return ( new TraceGraphRowsDTO() );
			}
			else
			{
				// Only the text before the first separator names the session; the collector's own
				// ID then replaces uniqueID for the column lookup and the returned UniqueID.
				string[] fields = uniqueID.Split( new string[] { StringTable.GetString45() }, StringSplitOptions.RemoveEmptyEntries );
				targetCollector = await _selfHostedPingServerService.GetCollectorBySessionID( fields.First() );

				if ( targetCollector is null )
					throw new Exception( "GetDisplayRows: ListType.Target couldn't find collector for:" + uniqueID + StringTable.GetString92() );

				uniqueID = targetCollector.GetID();
			}

			// A lone request with an empty ID stands for every row; its range is converted to UTC
			// once and copied into each generated request.
			if ( requests.Length == 1 && string.IsNullOrEmpty( requests[ 0 ].ID ) )
			{
				DateTime start = requests[ 0 ].Start.ToUniversalTime();
				DateTime end = requests[ 0 ].End.ToUniversalTime();

				if ( resolvedListType == ListType.Summary )
				{
					// Collectors for all hosts of the summary are fetched concurrently;
					// Task.WhenAll returns them in the order of summary.Hosts.
					ICollector[] collectors = await Task.WhenAll( summary.Hosts.Select( hostInfo => _selfHostedPingServerService.GetCollectorByUniqueID( hostInfo.CollectorUniqueID ) ) );
					requests = ( from collector in collectors
								 select new RowUpdateRequest {
									 ID = collector.GetID(),
									 Start = start,
									 End = end
								 } ).ToArray();
				}
				else if ( resolvedListType == ListType.AgentSummary )
				{
					IEnumerable<ISessionSnapshot> storedSessions = ( from session in await _selfHostedPingServerService.GetAllStoredSessionsAsync()
																	 where session.Sections.Sections.Count == 1 // this will exclude the campus agent from being reported in summaries List.Summary use case
																	 select session );

					requests = ( from localSession in storedSessions
								 select new RowUpdateRequest
								 {
									 // The row ID is the parsed session ID, then "?T=", then the
									 // first section's module name with the spacer removed.
									 ID = ParsedSummaryId.Parse( localSession.UniqueID ) + "?T=" + localSession.Sections.Sections[ 0 ].Module.Replace( Utility.MODULE_SPACER, "" ),
									 Start = start,
									 End = end
								 } ).ToArray();
				}
				else
				{
					// Stats over the zero-length range at end with no stat indices serve only to
					// list host IDs; a null result yields no requests.
					IRouteHostStats? tmpstats = await targetCollector.GetTraceStatsAsync( end, end, new int[] { }, cancelToken );
					int[] temp = tmpstats?.GetAllHostIDs() ?? new int[ 0 ];

					// Host IDs are shifted by one for the row suffix, e.g. host IDs 0 and 2 give
					// suffixes 1 and 3.
					requests = temp.Select( i => new RowUpdateRequest
					{
						ID = uniqueID + Utility.MODULE_SPACER + ( i + 1 ).ToString(),
						Start = start,
						End = end
					} ).ToArray();
				}
			}

			List<TraceGraphRowDTO> rowData = new List<TraceGraphRowDTO>( requests.Length );
			ColumnOrdering statDefs = _selfHostedPingServerService.GetStatDefs();

			IEnumerable<ColumnDef> defs = ( listType == ListType.Summary || listType == ListType.LiveShareList ) ? _selfHostedPingServerService.GetSummaryColDefs( uniqueID ) : _selfHostedPingServerService.GetTargetColDefs( uniqueID );

			IList<ColumnDef> columnDefs = defs.ToList();

			// An empty columnNames keeps every column definition.
			if ( columnNames.Any() )
			{
				columnDefs = columnDefs.Where( colDef => columnNames.Contains( colDef.Name ) ).ToList();
			}

			for ( int requestIndex = 0; requestIndex < requests.Length; requestIndex++ )
			{
				IRowUpdateRequest dataRequest = requests[ requestIndex ];
				// The text after the last separator, when present, is the host ID; with no
				// separator the host defaults to 1, and a non-numeric suffix makes int.Parse throw
				// outside the try below.
				string[] idParts = dataRequest.ID.Split( new string[] { StringTable.GetString45() }, StringSplitOptions.RemoveEmptyEntries );
				string id = idParts.First();

				int hostId = 1;

				if ( idParts.Length > 1 )
					hostId = int.Parse( idParts.Last() );

				// A request whose session or host is not found adds no row, so Rows can be shorter
				// than requests.
				ICollector? reporter = await _selfHostedPingServerService.GetCollectorBySessionID( id );

				var hosts = reporter?.GetHosts( new int[] { hostId } ).FirstOrDefault();
				if ( hosts != null )
				{
					// In case we get a stale id from the page re-creating the cache
					try
					{
						// Any exception from here on drops only this row and the loop continues
						// with the next request.
						IRouteHostStats stats = await reporter.GetTraceStatsByHostIDsAsync( new int[] { hosts.HostID }, dataRequest.Start.ToUniversalTime(), dataRequest.End.ToUniversalTime(), statDefs.IncludedIndices() );
						stats.SetStatDefs( statDefs );

						// Target lists number rows from one by request position; other list types
						// pass zero.
						var gridData = DtoFactory.CreateGridRow( reporter, hosts, listType == ListType.Target ? requestIndex + 1 : 0, stats.GetTargets()[ 0 ] );

						TraceGraphRowDTO? GridData = DtoFactory.CreateRowDTO( gridData, columnDefs );

						GridData.Editable = ( await UserPermission( resourcePath: gridData.GetID() ) ) == UserPermissionType.Edit;

						GridData.Start = dataRequest.Start;
						GridData.End = dataRequest.End;
						GridData.TraceStart = ( await reporter.GetDataTemporalsAsync() ).Start;
						GridData.TraceEnd = ( await reporter.GetDataTemporalsAsync() ).End;
						GridData.TraceInterval = ( await reporter.GetTraceIntervalAsync() ).TotalSeconds;
						GridData.IsRunning = ( await reporter.GetStatusAsync() == CollectorStatus.Running );
						GridData.SentinelId = reporter.GetSentinelID();

						rowData.Add( GridData );
					}
					catch ( Exception )
					{
					}
				}
			}

			TraceGraphRowsDTO retval =new TraceGraphRowsDTO();
			retval.Rows = rowData.ToArray();

			if ( resolvedListType == ListType.Summary )
			{
				// CanClose is the inverse of IsAllTargets; with no current-user service the
				// summary counts as editable.
				retval.Details = new SummaryDetailsDTO { SummaryName = summary.Name, CanClose = !summary.IsAllTargets, IsAllTargets = summary.IsAllTargets, HostCount = summary.Hosts.Count, ConfigurationID = summary.GetConfigID(), ListType = ListType.Summary, Editable = _currentUserService is null || await _currentUserService.HasTargetManagement() };
				retval.UniqueID = StringTable.GetString28() + IdCodec.GetRemoteIDFromLocal( summary.Id );
			}
			else if ( resolvedListType == ListType.AgentSummary )
			{
				retval.UniqueID = new ParsedSummaryId( agent.UniqueID, SummaryFormat.Agent ).Format();
				// HostCount is the number of requests, not of rows actually returned.
				retval.Details = new SummaryDetailsDTO { SummaryName = agent.Name, CanClose = false, ConfigurationID = GetDefaultConfigID(), HostCount = requests.Length, IsAllTargets = false, ListType = ListType.AgentSummary, Editable = false };
			}
			else if ( resolvedListType == ListType.Target )
			{
				TargetDetailsDTO td = DtoFactory.CreateTargetDetails( targetCollector );
				td.ListType = ListType.Target;
				td.Editable = ( await UserPermission( collector: targetCollector ) ) == UserPermissionType.Edit;
				retval.Details = td;
				retval.UniqueID = uniqueID;
			}

			// The two types differ only after a live-share link was resolved, so only link replies
			// carry the link's stored snapshot.
			if ( listType != resolvedListType )
			{
				retval.Details.DisplaySnapshotJson = displaySnapshotJson;
			}

			// Thresholds come from the display settings of the configuration named in Details, so
			// Details must already be set here.
			DisplaySettings settings = _selfHostedPingServerService.GetCurrentDisplaySettings( retval.Details.ConfigurationID );
			retval.WarningSpeed = settings.LatencyLevelWarn;
			retval.BadSpeed = settings.LatencyLevelCritical;
			retval.GraphScale = settings.ScaleSampleTimesMS;

			return retval;
		}
	}
}
