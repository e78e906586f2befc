/*
 * Handles the collector side of several hub and squad tasks. Sample-set acknowledgements are
 * matched to a live collector session and passed on. Cloud-connect settings can be cleared. The
 * last squad is reopened, or a new one is started, so a squad is active once startup finishes. A
 * background loop drains a shared queue of collector sessions under a lock, running a status scan
 * for each entry whenever a signal arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using App.Strings;
using Events;
using MagHubShared.Messaging.Messages.HubMessages;
using Remoting;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;


namespace Collector
{
  public partial class PingServerService : RemotableService, Seldevel.Controller.IPingServer, Seldevel.Controller.IPingServerSettings, IDisposable
  {
    private async Task HandleSessionDataAckAsync(SessionDataReceivedAckMessage ackMessage)
    {
      foreach (SentinelSessionDataAck state in ackMessage.AckedStates)
      {
        // A fresh context per acknowledged state keeps each lookup bound to its own ack.
        AckMatchContext context = new AckMatchContext();
        context.ack = state;
        // Legacy sessions are searched first, and collector sessions only when no legacy session
        // matched.
        CollectorService collector = this.legacySessions.Values.FirstOrDefault(context.IsAckSession);
        if (collector == null)
          collector = this.collectorSessions.Values.FirstOrDefault(context.IsAckSessionAlt);
        if (collector != null)
          await collector.Session().AcknowledgeSampleSetAsync(context.ack.LastSampleSetID);
        else
          this.ReportError(new Exception(string.Format(StringTable.GetAckSessionNotFound(), context.ack.SessionID, context.ack.SessionUniqueID)));
      }
    }

    private async Task ClearCloudConfigAsync(IRemoteFlag request)
    {
      await this.ClearCloudConnectConfigAsync();
      // The handler runs only after clearing has completed, and only when the request is enabled
      // and a handler is set.
      if (request.IsEnabled && this.cloudConfigHandler != null)
        await this.cloudConfigHandler(request);
    }

    public async Task OpenLastSquadAsync()
    {
      try
      {
        ServerSettings settings = PingServerService.GetSettingsStore().GetServerSettings();
        if (!string.IsNullOrEmpty(settings.LastSquadGuid))
        {
          Seldevel.Persistence.ISquad squad = await this.storage.Squads().GetSquadAsync(settings.LastSquadGuid);
          // An untouched squad left with no sessions and no all-targets summary is deleted, not
          // reopened.
          if (squad != null && squad.HasDefaultDescription)
          {
            Seldevel.Persistence.ISquadSession[] sessions = await this.storage.Squads().GetSquadSessionsAsync(squad.DbID);
            Seldevel.Persistence.ISquadSummary[] summaries = await this.storage.Squads().GetSquadSummariesAsync(squad.DbID);
            if (sessions.Length == 0 && !summaries.Any(summary => summary.IsAllTargets))
            {
              await this.storage.Squads().DeleteSquadAsync(squad.DbID);
              settings.LastSquadGuid = null;
            }
          }
          // A missing squad or a disabled reopen setting clears the guid so that nothing is
          // opened.
          if (squad == null || settings.DisableOpenLastSquad)
            settings.LastSquadGuid = null;
          try
          {
            if (settings.LastSquadGuid != null)
              await this.OpenSquadAsync(settings.LastSquadGuid);
          }
          catch (Seldevel.Persistence.SessionAlreadyInUseException)
          {
            // A squad already in use leads to a new squad whose description is built from a string
            // plus the current local date and time.
            await this.StartNewSquad(StringTable.GetString806() + Clock.Now.ToShortDateString() + StringTable.GetString23() + Clock.Now.ToLongTimeString());
          }
        }
      }
      finally
      {
        // This runs even when an earlier step threw, so a squad is opened whenever none is active.
        if (this.activeSquad == null)
          await this.StartNewSquad(null);
      }
    }

    public async Task<Seldevel.Persistence.ISquad> StartNewSquad(string description)
    {
      if (description == null)
        description = StringTable.GetNewSquadPrefix() + Clock.Now.ToShortDateTimeString();
      // The current squad is closed down before the replacement is created and opened.
      await this.CloseDownSquadAsync();
      Seldevel.Persistence.Squad squad = new Seldevel.Persistence.Squad()
      {
        Description = description,
        CreatedTimestamp = Clock.UtcNow,
        Guid = Guid.NewGuid(),
        IsNewlyCreated = true
      };
      await this.storage.Squads().AddSquadAsync((Seldevel.Persistence.ISquad) squad);
      // The summary reads squad.DbID only after AddSquadAsync has completed.
      Seldevel.Persistence.SquadSummary summary = new Seldevel.Persistence.SquadSummary()
      {
        Description = StringTable.GetAllTargetsDescription(),
        Guid = Guid.NewGuid(),
        SquadDbID = squad.DbID,
        IsAllTargets = true
      };
      await this.storage.Squads().AddSquadSummaryAsync((Seldevel.Persistence.ISquadSummary) summary);
      await this.OpenSquadInternalAsync(squad.Guid.ToString(), true);
      this.squadCreated?.Invoke();
      return squad;
    }

    private async Task ProcessAggregationQueueAsync()
    {
      while (true)
      {
        await this.pendingSignal.WaitAsync();
        while (true)
        {
          CollectorService collector = null;
          DateTime? fromTime;
          // Each entry is taken from the front under the lock and removed there, so the list is
          // handled first in, first out.
          lock (this.pendingCollectorSessions)
          {
            if (this.pendingCollectorSessions.Count == 0)
              break;
            var valueTuple = this.pendingCollectorSessions[0];
            collector = valueTuple.Item1;
            fromTime = valueTuple.Item2;
            this.pendingCollectorSessions.RemoveAt(0);
          }
          // Entries whose collector or status source is null are dropped without a scan.
          if (collector?.StatusSource() == null)
            continue;
          try
          {
            DateTime end;
            if (fromTime.HasValue)
            {
              end = fromTime.GetValueOrDefault();
            }
            else
            {
              IDateTimeRange temporalsAsync = await collector.GetDataTemporalsAsync();
              // With no start time given, the scan ends at the end of the collector's data range,
              // or at local now when there is none.
              end = temporalsAsync != null ? temporalsAsync.End : DateTime.Now;
            }
            // The bucket size is read as seconds, so a configured value of 60 gives 60-second
            // buckets.
            await collector.StatusSource().StartScan(collector.HostName(), end, TimeSpan.FromSeconds(collector.Configuration().AggregationBucketSize), collector.Profile(), collector.HostSet(), () => collector.Status());
          }
          catch (Exception ex)
          {
            this.errorCallback?.Invoke(ex);
            // After an error the inner drain stops, and any remaining entries stay queued until
            // the next signal.
            break;
          }
        }
      }
    }

    private sealed class QueueItemMatcher
    {
      public CollectorService Collector;
      public DateTime? FromTime;
      public DateTime? ToTime;

      /// <summary>
      /// The collector must be the same instance, and both times must be equal, so two nulls count
      /// as a match.
      /// </summary>
      internal bool Matches((CollectorService, DateTime?, DateTime?) match)
      {
        return ReferenceEquals(match.Item1, this.Collector) && match.Item2 == this.FromTime && match.Item3 == this.ToTime;
      }
    }

    private sealed class AggregationClosure
    {
      public PingServerService Owner;
      public CollectorService Collector;
      public ProgressInfo Progress;

      internal void NotifyAggregationStopped()
      {
        // Tells listeners that aggregation has stopped by sending a state with Started set to
        // false.
        this.Owner.aggregationCallback?.Invoke(new AggregationProcessState() { Started = false });
      }

      /// <summary>Asynchronously processes a single sample set's aggregation in a background thread.</summary>
      internal async Task RunAggregationAsync()
      {
        try
        {
          try
          {
            Trace.WriteLine(StringTable.GetAggregationStarting());
            await this.Collector.ProcessSampleSetAggregationAsync(this.Progress);
            // The collector is marked inactive only when aggregation finishes without throwing.
            this.Collector.SetActive(false);
          }
          catch (OperationCanceledException)
          {
          }
          catch (Exception ex)
          {
            this.Owner.errorCallback?.Invoke(ex);
          }
        }
        finally
        {
          // The progress object is disposed whether the run succeeded, was cancelled or failed.
          this.Progress?.Dispose();
        }
        this.Progress?.SetCurrentOperationCompleted();
      }
    }
  }
}
