/*
 * Collects diagnostic text from a ping server, a license service, a settings file and a set of
 * data folders, turning failures into message text instead of letting them escape. Most probes run
 * their work through TimeoutRunner.Run with a fixed time limit and the caller's token, and handle
 * cancellation and other exceptions in separate catch blocks so each gets its own message.
 * GetFullReportAsync loads the cloud settings, then runs the sentinel report and then the session
 * report, joining their lines into one array. ScanProbeTargetsAsync differs from the others: it
 * rethrows cancellation between targets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using Seldevel.Util;

namespace Caching
{
  public static class DiagnosticProbes
  {
    /// <summary>
    /// One data location to scan: Folder is joined to each candidate file name by plain
    /// concatenation, and Title labels the location in the output.
    /// </summary>
    public class ProbeTarget
    {
      public string Folder { get; set; }
      public string Title { get; set; }
    }

    public static async Task<string> GetDatabaseIntegrityReportAsync(IPingServer pingServer, CancellationToken token)
    {
      try
      {
        var integrityCheckResults = await TimeoutRunner.Run(async () => {
          var results = await pingServer.GetDatabaseIntegrityAsync();
          // The result is the heading followed by every integrity result, joined with a separator,
          // so an empty result set gives only the heading.
          return StringTable.GetString1305() + string.Join(StringTable.GetString313(), results);
        }, TimeSpan.FromSeconds(5), token);
        return integrityCheckResults;
      }
      catch (OperationCanceledException)
      {
        return StringTable.GetString933();
      }
      catch (Exception ex)
      {
        return StringTable.GetString934() + ex.Message;
      }
    }

    public static async Task<string[]> GetLicenseDebugInfoAsync(ILicenseService licenseService, CancellationToken token)
    {
      string[] info;

      try
      {
        var information = await TimeoutRunner.Run(() => {
          //get all debug info
          return licenseService.GetDebugInfo(true, true);
        }, TimeSpan.FromSeconds(2.5), token);

        info = information;
      }
      catch (OperationCanceledException)
      {
        info = new[] { StringTable.GetString935() };
      }
      catch (Exception ex)
      {
        info = new[] { StringTable.GetString936() + ex.Message };
      }
      return info;
    }

    public static async Task<string> GetCollectorStatusAsync(IPingServer pingServer, CancellationToken token)
    {
      string infoText;

      try
      {
        var information = await TimeoutRunner.Run(() => {
          // The two counts come from separate calls, so they need not describe the same moment.
          int collectorCount = pingServer.CollectorCount();
          int runningCollectorCount = pingServer.RunningCollectorCount();
          return string.Format(StringTable.GetString937(), collectorCount, runningCollectorCount);
        }, TimeSpan.FromSeconds(2.5), token);

        infoText = information;
      }
      catch (OperationCanceledException)
      {
        infoText = StringTable.GetString938();
      }
      catch (Exception ex)
      {
        infoText = StringTable.GetString939() + ex.Message;
      }
      return infoText;
    }

    public static async Task<string[]> GetFullReportAsync(string settingsPath, IPingServer pingServer, CancellationToken token)
    {
      var information = new List<string>();
      try
      {
        // SettingStorage is built with null as its second argument; if reading the settings
        // throws, neither sub-report runs and only the error line is returned.
        var cloudSettings = new SettingStorage(settingsPath, null).GetServerSettings().CloudServerSettings;
        // The sentinel lines come before the session lines because the awaits run one after
        // another.
        information.AddRange(await GetSentinelReportAsync(cloudSettings, pingServer, token));
        information.AddRange(await GetSessionInfoReportAsync(pingServer, token));
      }
      catch (Exception ex)
      {
        information.Add(StringTable.GetString940() + ex.Message);
      }
      return information.ToArray();
    }

    public static async Task<List<string>> GetSessionInfoReportAsync(IPingServer pingServer, CancellationToken token)
    {
      // The heading is added before the try, so even a failure yields a list with the heading and
      // the error line.
      var information = new List<string> { StringTable.GetString941() };
      try
      {
        // The token passed to Task.Run only affects whether the work starts; a fetch already in
        // progress is not stopped by it.
        var infos = await Task.Run(() => pingServer.GetCloudConnectSessionInfosAsync(), token);

        foreach (var item in infos)
        {
          // Cancellation is checked once per session, and breaking keeps the lines already built
          // instead of discarding them.
          if (token.IsCancellationRequested)
            break;

          information.Add(string.Format(StringTable.GetString942(),
            item.OriginalTarget, item.Status, item.SessionUniqueID, item.HubSessionID,
            item.LastSampleSetCollectedDateTime.ToLongDateString() + item.LastSampleSetCollectedDateTime.ToLongTimeString(),
            item.LastSampleSetPersistedDateTime.ToLongDateString() + item.LastSampleSetPersistedDateTime.ToLongTimeString(),
            item.LastSampleSetDbId));
        }
      }
      catch (Exception ex)
      {
        information.Add(StringTable.GetString943() + ex.Message);
      }
      return information;
    }

    public static async Task<List<string>> GetSentinelReportAsync(CloudServerSettings cloudSettings, IPingServer pingServer, CancellationToken token)
    {
      List<string> connectInformation = new List<string>();

      try
      {
        // The lambda adds to the same list that it returns, so if it throws partway, the lines
        // added so far stay in the list and the error line is appended after them.
        connectInformation = await TimeoutRunner.Run(async () => {
          connectInformation.Add(string.Format(StringTable.GetString1306(), cloudSettings.IsSentinelClient));

          // Agent details and connection info are added only for a sentinel client; otherwise the
          // report holds just the flag line.
          if (cloudSettings.IsSentinelClient)
          {
            if (!string.IsNullOrEmpty(cloudSettings.AgentName))
              connectInformation.Add(StringTable.GetString1307() + cloudSettings.AgentName);

            if (!string.IsNullOrEmpty(cloudSettings.AgentLinkID))
              connectInformation.Add(StringTable.GetString1308() + cloudSettings.AgentLinkID);

            var sentinelConnectionInfo = await pingServer.GetSentinelConnectionInfo();
            connectInformation.Add(string.Format(StringTable.GetString1309(), sentinelConnectionInfo.OpenSentinelSessions));
            connectInformation.Add(StringTable.GetString1310() + sentinelConnectionInfo.ConnectionState.ToString());
            connectInformation.Add(StringTable.GetString1311() + sentinelConnectionInfo.LastConnectionErrorMessage);
          }
          return connectInformation;
        }, TimeSpan.FromSeconds(3), token);
      }
      catch (Exception ex)
      {
        // This catch also receives OperationCanceledException, so a timeout or cancellation is
        // reported with the same prefix as any other error.
        connectInformation.Add(StringTable.GetString944() + ex.Message);
      }
      return connectInformation;
    }

    public static async Task<string> ScanProbeTargetsAsync(IEnumerable<ProbeTarget> targets, CancellationToken token)
    {
      var results = new List<string>();
      var fileNames = new string[]
      {
        StringTable.GetString10(),
        StringTable.GetString947(),
        StringTable.GetString948()
      };

      foreach (var target in targets)
      {
        try
        {
          var result = await TimeoutRunner.Run(delegate ()
          {
            var basePath = target.Folder;
            string dataLocationInfo = target.Title + StringTable.GetString945();
            bool foundDataFile = false;
            var stringBuilder = new List<string>();
            // Each file is checked separately, and the empty catch means one unreadable file does
            // not hide the others.
            foreach (string text in fileNames)
            {
              try
              {
                string path = basePath + text;
                if (File.Exists(path))
                {
                  var fileInfo = new FileInfo(path);
                  // Each entry is the file's size, formatted by FilesystemUtils.BytesAsString,
                  // followed by its file name.
                  stringBuilder.Add(FilesystemUtils.BytesAsString(fileInfo.Length, 1, StringTable.GetString10()) + text);
                  foundDataFile = true;
                }
              }
              catch
              {
              }
            }
            // Returning null omits a location with none of the files from the results, instead of
            // listing it as empty.
            if (!foundDataFile)
              return null;

            return dataLocationInfo + string.Join(StringTable.GetString946(), stringBuilder);

          }, TimeSpan.FromSeconds(2.5), token);

          if (result != null)
            results.Add(result);
        }
        catch (OperationCanceledException)
        {
          results.Add(StringTable.GetString949() + target.Title + StringTable.GetString950());
        }
        catch (Exception ex)
        {
          results.Add(StringTable.GetString951() + target.Title + StringTable.GetString952() + ex.Message);
        }
        // Thrown after each target, so on cancellation the loop ends with an exception and the
        // results gathered so far are not returned.
        token.ThrowIfCancellationRequested();
      }

      return string.Join(StringTable.GetString23(), results);
    }
  }
}
