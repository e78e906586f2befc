/*
 * Opens or reuses trace and summary windows and finds the collector for a given session.
 * CreateCollectorAsync searches the open trace windows and then the summary windows, sharing one
 * CollectorFilter whose collector slot each TryMatchSession call can fill by reference, and
 * creates a summary window only when nothing matched. GetOrCreateTraceWindowAsync checks the
 * license mode before it builds a new TraceWindowController on the main thread and registers it in
 * GetWindowControllers. OpenTraceWindowAsync and OpenSummaryWindowAsync bring a window already
 * showing that id to the front, and otherwise create one and restore its layout from the running
 * squad's saved workspace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using a;
using App.StringTables;
using AppKit;
using Foundation;
using GraphWidgets;
using HubServer;
using LocalizationResources;
using TraceWindows;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ViewModel;
using TraceWindowController = GraphWidgets.TraceWindowController;

namespace AppShell
{
  public partial class AppDelegate : NSApplicationDelegate
  {
    /// <summary>
    /// Fills matchedWindows with every window whose view model matched sessionId and returns the
    /// matched collector, which is null if even a newly created summary window does not match.
    /// </summary>
    internal static async Task<ICollector> CreateCollectorAsync(string sessionId, List<TraceWindowController2> matchedWindows)
    {
      // One shared slot, so a collector found in a trace window is already set when the summary
      // windows are checked.
      CollectorFilter lookup = new CollectorFilter();
      lookup.collector = null;
      foreach (TraceWindowController current in GetTraceWindows())
      {
        if (((GraphViewModel) current.ViewModel).TryMatchSession(sessionId, ref lookup.collector))
          matchedWindows.Add((TraceWindowController2) current);
      }
      foreach (ISummaryWindow summaryWindow in GetSummaryWindows())
      {
        if (lookup.collector != null)
        {
          matchedWindows.AddRange((IEnumerable<TraceWindowController2>) GetSummaryWindows().Where(lookup.Matches));
        }
        else
        {
          foreach (ISummaryWindow window in GetSummaryWindows())
          {
            if (((GraphViewModel) window.ViewModel).TryMatchSession(sessionId, ref lookup.collector))
              matchedWindows.Add((TraceWindowController2) window);
          }
        }
      }
      // Only when no open window matched does a new summary window get created and awaited.
      if (lookup.collector != null)
        return lookup.collector;
      ISummaryWindow currentWindow = await CreateSummaryWindowAsync();
      if (currentWindow != null)
      {
        await currentWindow.WaitForReadyAsync(10, 3000);
        // The new window is matched only after it has been waited on, so its view model can take
        // part in TryMatchSession.
        if (((GraphViewModel) currentWindow.ViewModel).TryMatchSession(sessionId, ref lookup.collector))
          matchedWindows.Add((TraceWindowController2) currentWindow);
      }
      return lookup.collector;
    }

    /// <summary>
    /// Exceptions from an async void method cannot reach a caller, so they are caught and shown in
    /// the error dialog here.
    /// </summary>
    private static async void ShowAlertLog()
    {
      try
      {
        await AlertLogBuilder.ShowAlertLogAsync(null);
      }
      catch (Exception ex)
      {
        ExceptionReporter.Instance.ShowErrorDialog(ex);
      }
    }

    /// <summary>
    /// Prefers the first trace window that DelegateCache accepts as reusable and brings it to the
    /// front, and otherwise falls through to the license-checked creation path.
    /// </summary>
    private static async Task<TraceWindowController> GetOrCreateFirstTraceWindowAsync()
    {
      TraceWindowController window = GetTraceWindows().FirstOrDefault(DelegateCache.Instance.IsReusableTraceWindow);
      if (window != null)
      {
        window.Window.MakeKeyAndOrderFront((NSObject) GetApplication());
        return window;
      }
      return await GetOrCreateTraceWindowAsync();
    }

    /// <summary>
    /// Returns null when the license is not activated, when the user declines the free-mode alert,
    /// when the standard limit is hit, or when any exception is reported.
    /// </summary>
    internal static async Task<TraceWindowController> GetOrCreateTraceWindowAsync()
    {
      TraceWindowController window = null;
      try
      {
        if (!GetLicensing().IsActivated())
          return null;
        // In free mode, with one trace window open, confirming the alert closes that window's
        // collector and the window, so the count stays at one after the new window is added.
        if (GetLicensing().GetStatusMode() == LicenseStatusMode.FREE && GetTraceWindows().Count >= 1)
        {
          FindPingWindow().Log(StringCache.FreeLimitReachedMessage());
          if (!AlertPresenter.ShowAlert(GetMainWindow(), Strings.FreeLimitationSimultaneousTargets))
            return null;
          TraceWindowController targetWindow = GetTraceWindows().First();
          try
          {
            await targetWindow.ViewModel.CloseCollectorAsync(true);
          }
          catch (Exception ex)
          {
            ExceptionReporter.Instance.ShowErrorDialog(ex);
          }
          targetWindow.Close();
          GetWindowControllers().Remove((TraceWindowController2) targetWindow);
        }
        // Standard mode allows at most two trace windows, so a third request only shows a critical
        // alert.
        if (GetLicensing().GetStatusMode() == LicenseStatusMode.STANDARD && GetTraceWindows().Count >= 2)
        {
          AlertPresenter.ShowAlert(GetMainWindow(), Strings.StandardLimitationSimultaneousTargets, Strings.DialogOkayButton, NSAlertStyle.Critical);
          return null;
        }
        window = null;
        ((NSObject) GetApplication()).InvokeOnMainThread(() =>
        {
          string target = GetSelectedSummaryText();
          window = new TraceWindowController();
          window.Window.Delegate.AddFrameChanged(SaveWindowStateSafely);
          ((TraceWindowController2) window).GetControlPanel().GetTargetInput().SetTarget(target);
          PositionWindowCascade((NSWindow) window.Window);
          window.Window.MakeKeyAndOrderFront((NSObject) GetApplication());
          ((TraceWindowController2) window).AddClosed(RemoveWindow);
          GetWindowControllers().Add((TraceWindowController2) window);
        });
        return window;
      }
      catch (Exception ex)
      {
        ExceptionReporter.Instance.ShowErrorDialog(ex);
        return null;
      }
    }

    /// <summary>
    /// Reuses a window already bound to sessionId, and otherwise creates one and attaches the
    /// session's collector to it.
    /// </summary>
    internal static async Task<TraceWindowController> OpenTraceWindowAsync(string sessionId, TraceWindowDetails traceWindow, bool createIfMissing)
    {
      TraceWindowController window = GetTraceWindows().FirstOrDefault(w => w.ViewModel.GetSessionId() == sessionId);
      if (window != null)
      {
        window.Window.MakeKeyAndOrderFront((NSObject) GetApplication());
        return window;
      }
      window = await GetOrCreateTraceWindowAsync();
      if (window == null)
        return null;
      // A null collector id from the lookup falls back to loading the session, and a null or empty
      // result from both throws.
      string collectorId = await GetClient().GetCollectorIDBySessionIDAsync(sessionId) ?? await GetClient().LoadSessionAsync(sessionId);
      if (string.IsNullOrEmpty(collectorId))
        throw new Exception(StringCache.CollectorNotFoundMessage());
      ICollector collector = await GetClient().GetCollectorByIDAsync(collectorId);
      await window.SetCollectorAsync(collector);
      // A negative interval leaves the view model's own trace interval unchanged.
      if (collector.GetTraceInterval() >= TimeSpan.Zero)
        window.ViewModel.SetTraceInterval(collector.GetTraceInterval());
      // Without explicit details, the layout saved for this session in the running squad's
      // workspace is used, if one exists.
      if (traceWindow == null)
      {
        ISquad squad = await GetClient().GetRunningSquadAsync();
        WorkspaceState workspace = WorkspaceLayoutStore.LoadWorkspaceForSquad(squad);
        if (workspace != null)
          traceWindow = WorkspaceLayoutStore.ReadWindowLayout(workspace).TraceWindows.FirstOrDefault(details => details?.SessionID == sessionId);
      }
      if (traceWindow != null)
      {
        try
        {
          await window.RestoreWindowDetailsAsync(traceWindow);
        }
        catch (Exception ex)
        {
          ExceptionReporter.Instance.ShowErrorDialog(ex);
        }
      }
      // The collector is started only for a fresh session with no saved layout and only when the
      // caller asks for it.
      if (traceWindow == null && createIfMissing)
        await window.ViewModel.StartCollectorAsync();
      return window;
    }

    internal static async Task<ISummaryWindow> OpenSummaryWindowAsync(string summaryId, SummaryWindowDetails summaryWindow)
    {
      ISummaryWindow window = GetSummaryWindows().FirstOrDefault(w => w.ViewModel.GetSummaryId() == summaryId);
      if (window != null)
      {
        window.Window.MakeKeyAndOrderFront((NSObject) GetApplication());
        return window;
      }
      ISummary summary = GetClient().FindSummaryByUniqueID(summaryId);
      // Here window is still null, so an unknown summary id returns null.
      if (summary == null)
        return window;
      window = await ShowSummaryAsync(summary, (string) null);
      if (summaryWindow == null)
      {
        ISquad squad = await GetClient().GetRunningSquadAsync();
        WorkspaceState workspace = WorkspaceLayoutStore.LoadWorkspaceForSquad(squad);
        if (workspace != null)
          summaryWindow = WorkspaceLayoutStore.ReadWindowLayout(workspace).SummaryWindows.FirstOrDefault(details => details?.SummaryUniqueID == summary.UniqueID);
      }
      if (summaryWindow != null)
      {
        try
        {
          // A failed restore is reported, and the window is still returned.
          await window.RestoreWindowDetailsAsync(summaryWindow);
        }
        catch (Exception ex)
        {
          ExceptionReporter.Instance.ShowErrorDialog(ex);
        }
      }
      return window;
    }
  }
}
