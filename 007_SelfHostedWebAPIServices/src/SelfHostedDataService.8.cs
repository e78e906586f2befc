/*
 * Connects web-facing requests to the self-hosted ping server. It covers adding and removing hosts
 * in summaries, renaming and deleting summaries, controlling sessions and listing summaries as
 * DTOs. Incoming web identifiers are parsed with EntityId.A, or trimmed and passed to IdCodec.B,
 * before they reach collectors or the ping server service. Outgoing summary IDs are built the
 * other way, with StringTable.GetString28 and IdCodec.b. Listing reads the current user's
 * authentication type and claims to limit and flag what is returned.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using SharedWebAPI.Services;
using SharedWebAPI;
using SharedWebAPI.WebModels;
using Microsoft.EntityFrameworkCore;
using SelfHostedWebMigrations;
using System.Diagnostics.CodeAnalysis;
using Identifiers;
using Targets;
using Text;
using SharedWebAPI.Controllers;
using MagHubShared;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Services
{
   public partial class SelfHostedDataService : IWebDataService
   {

      public async Task AddHostAsync(string hostQuery, string summaryId)
      {
         EntityId hostId = EntityId.A(hostQuery);
         ICollector collector = await GetCollector(hostId.A());
         var summary = GetPingServerSummary(summaryId);
         // When hostId.a() yields null, 1 is passed instead; RemoveHostAsync refuses a null value
         // rather than falling back.
         await summary.AddHostAsync(collector.C(), hostId.a() ?? 1);
      }

      public async Task RemoveHostAsync(string hostQuery, string summaryId)
      {
         EntityId hostId = EntityId.A(hostQuery);
         ICollector collector = await GetCollector(hostId.A());
         var summary = GetPingServerSummary(summaryId);
         // Removal needs an explicit value, so a null one raises an exception.
         if (hostId.a() != null)
         {
            await summary.RemoveHostAsync(collector.C(), hostId.a().Value);
         }
         else
         {
            throw new Exception(StringTable.GetString118());
         }
      }

      public async Task RenameSummaryAsync(string webSummaryId, string newName)
      {
         // Remove(0, 4) drops the first four characters, so "abcdXYZ" becomes "XYZ" before
         // decoding; an input shorter than four characters makes Remove throw.
         string summaryId = IdCodec.B(webSummaryId.Remove(0, 4));
         await _selfHostedPingServerService.RenameSummaryAsync(summaryId, newName);
      }

      public async Task DeleteSummaryAsync(string webSummaryId)
      {
         // Uses the same four-character trim as RenameSummaryAsync.
         string summaryId = IdCodec.B(webSummaryId.Remove(0, 4));
         await _selfHostedPingServerService.DeleteSummaryAsync(summaryId);
      }

      public async Task SessionCloseAsync(string webId = "", DateTime? absoluteCutoff = null, bool closeAll = false)
      {
         // The collector is found by session ID through the ping server service. It is closed
         // before the broadcast, so if CloseAsync throws, no SessionClosed event is sent.
         ICollector target = await _selfHostedPingServerService.GetCollectorBySessionID(EntityId.A(webId).A()); await target.CloseAsync(false);
         _eventBroadcastingService.SessionClosed(EntityId.A(webId).A());
      }

      public async Task SessionSetTraceIntervalAsync(string webId, TimeSpan newTraceInterval)
      {
         ICollector target = await GetCollector(EntityId.A(webId).A());
         await target.SetTraceIntervalAsync(newTraceInterval);
      }

      public async Task SessionSetConfigurationAsync(string webId, string configId)
      {
         ICollector target = await GetCollector(EntityId.A(webId).A());
         await target.SetConfigurationAsync(configId);
      }

      public async Task SessionPauseAsync(string webId)
      {
         // A null or empty webId is ignored without error, while a lookup that finds no collector
         // throws with the id in the message.
         if (!string.IsNullOrEmpty(webId))
         {
            ICollector target = await GetCollectorBySessionId(EntityId.A(webId).A()) ?? throw new Exception(StringTable.GetString120() + webId + StringTable.GetString92());
            await target.PauseAsync();
         }
      }



      public async Task<List<SummaryDTO>> GetSummarysAsync()
      {
         string? summaryFilter = null;
         // Live-share users are recognised by their authentication type, and only when a
         // live-share handler is present.
         var isLiveShare = _httpContextAccessor.HttpContext.User.Identity.AuthenticationType == StringTable.GetString0() && _liveShareAuthHandler != null;
         if (isLiveShare)
         {
            var liveShareLink = await _liveShareAuthHandler.GetCookieLiveShareLinkAsync() ?? throw new Exception(StringTable.GetString119());
            // The cookie link's summary ID is turned back into the internal form, which limits the
            // listing to that single summary.
            summaryFilter = IdCodec.B(liveShareLink.SummaryID.Replace(StringTable.GetString28(), StringTable.GetString5()));
         }
         // Without a current user service both flags are false, so no summary is marked editable.
         var canEditAllTargets = _currentUserService != null ? await _currentUserService.HasTargetManagement() : false;
         var canEdit = _currentUserService != null ? await _currentUserService.HasSummaryManagementClaim() : false;
         // An empty filter lets every summary through. All-targets summaries sort first, then the
         // rest by name, with null names sorted under a fixed placeholder. TargetCount is 0 when
         // Hosts is null. Editable uses the target-management result for all-targets summaries and
         // the summary-management claim otherwise.
         return _selfHostedPingServerService.GetAllSummaryDetails()
             .Where(s => string.IsNullOrEmpty(summaryFilter) || summaryFilter == s.UniqueID)
             .OrderByDescending(s => s.IsAllTargets).ThenBy(s => s.Name ?? StringTable.GetString87())
             .Select(s => new SummaryDTO()
             {
                UniqueID = StringTable.GetString28() + IdCodec.b(s.UniqueID),
                Name = s.Name,
                CanClose = s.Deletable,
                CanChangeTargets = !s.IsAllTargets,
                TargetCount = s.Hosts?.Count() ?? 0,
                IsAllTargets = s.IsAllTargets,
                Editable = s.IsAllTargets ? canEditAllTargets : canEdit
             }).ToList();
      }
   }
}
