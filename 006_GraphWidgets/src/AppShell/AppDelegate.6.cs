/*
 * Startup and restart routines for the app: trimming open collectors to the license mode,
 * restoring trace and summary windows from a saved workspace layout, validating the stored license
 * key again, installing a helper before relaunch, and tearing down windows, collectors and
 * summaries. EnforceCollectorLimitAsync closes surplus collectors before it calls RunAsync with
 * true, so windows are restored only for sessions that still map to a collector. All members are
 * static and reach shared state through accessor calls such as Controller(), LicenseStatus() and
 * LicenseManager(), so their results depend on what those hold at call time.
 */
using System.Linq;

namespace AppShell
{
    public partial class AppDelegate : AppKit.NSApplicationDelegate
    {
        #region System

        /// <summary>
        /// Outside pro mode, trims open collectors to what the license mode allows, then restores
        /// windows, calls the startup dialog with false and finally awaits Services().r(); the
        /// restore runs after trimming, so it sees the reduced collector set.
        /// </summary>
        private static async System.Threading.Tasks.Task EnforceCollectorLimitAsync()
        {
            GraphWidgets.IN.a()?.b();

            if (!AppShell.AppDelegate.LicenseStatus().IsProMode())
            {
                // The default is 0, but every non-throwing branch of the switch sets a value, so
                // zero never reaches the comparison below.
                int allowed = default;
                switch (AppShell.AppDelegate.LicenseStatus().D())
                {
                    case Seldevel.Licensing.LicenseStatusMode.d:
                        // Using one collector without an activated license.
                        allowed = 1;
                        break;

                    case Seldevel.Licensing.LicenseStatusMode.c:
                        // Using two collectors without an activated license.
                        allowed = 2;
                        break;

                    // Any other mode ends the method here, before any collector is closed or any
                    // window is restored.
                    default:
                        throw new System.NotImplementedException(
                            message: App.StringTables.StringCache.Fy());
                }

                if (AppShell.AppDelegate.Controller().CollectorCount() > allowed)
                {
                    var sessions = AppShell.AppDelegate.Controller().GetCollectorSessionData();

                    // Closes the first Length - allowed entries in array order and keeps the tail;
                    // with three sessions and allowed 1, indexes 0 and 1 are closed and
                    // sessions[2] stays open.
                    for (int i = 0; i < sessions.Length - allowed; i++)
                    {
                        // Each close is awaited before the next one starts, so closes run one at a
                        // time.
                        await AppShell.AppDelegate.Controller().CloseCollectorAsync(
                            collectorID: sessions[i].CollectorID);
                    }
                }
            }

            // Passing true makes RunAsync skip layout trace windows whose session no longer maps
            // to a collector, which includes the ones just closed.
            await AppShell.AppDelegate.RunAsync(true);

            TraceWindows.LicenseActivator.ShowStartupDialog(false);

            await AppShell.AppDelegate.Services().r();
        }
        #endregion System

        #region Service

        /// <summary>
        /// When a helper install is needed, the app relaunches only if the install reports success
        /// and quits otherwise; with no install needed it relaunches directly.
        /// </summary>
        private static async System.Threading.Tasks.Task InstallHelperAndRelaunchAsync()
        {
            if (AppShell.AppDelegate.NeedsHelperInstall())
            {
                if (await TraceWindows.DaemonInstaller.InstallServiceAsync(null))
                {
                    AppShell.AppDelegate.RelaunchApplication();
                }
                else
                {
                    AppShell.AppDelegate.QuitApplication();
                }
            }
            else
            {
                AppShell.AppDelegate.RelaunchApplication();
            }
        }
        #endregion Service

        #region Restart

        /// <summary>
        /// Each stage has its own try block, so a failure while saving window state or closing
        /// windows is shown in an error dialog and the later stages still run.
        /// </summary>
        private static async System.Threading.Tasks.Task CloseAndDeleteAllAsync()
        {
            try
            {
                AppShell.AppDelegate.SaveWindowState();
            }
            catch (System.Exception exception)
            {
                TraceWindows.ExceptionReporter.Instance.ShowErrorDialog(
                    exception);
            }

            try
            {
                AppShell.AppDelegate.CloseAllWindows();
            }
            catch (System.Exception exception)
            {
                TraceWindows.ExceptionReporter.Instance.ShowErrorDialog(
                    exception);
            }

            try
            {
                // Summaries are deleted only if closing the collectors did not throw; an exception
                // from the close skips the delete.
                await AppShell.AppDelegate.Controller().CloseCollectorsAsync();

                await AppShell.AppDelegate.Controller().DeleteAllSummariesAsync();
            }
            catch (System.Exception exception)
            {
                TraceWindows.ExceptionReporter.Instance.ShowErrorDialog(
                    exception);
            }
        }
        #endregion Restart

        #region Tasks

        /// <summary>
        /// Reads the current license and, depending on its p() value and the requested kind,
        /// validates its key again, returning the new license and whether the new license's c()
        /// matches the old one's D().
        /// </summary>
        private static async System.Threading.Tasks.Task<(Seldevel.Licensing.ILicense New, bool Same)> LoadLicenseAsync(Callbacks.Licensing2.LicenseKind mode)
        {
            var license = AppShell.AppDelegate.LicenseManager().GetCurrent();

            Seldevel.Licensing.ILicense result = null;

            switch (license.p())
            {
                // Only with reason al does the kind choose a contact address: OwnContact uses the
                // license's o() value and DefaultContact a value from the string table. For any
                // other reason, result stays null unless the check below runs.
                case Seldevel.Licensing.InvalidReason.al:
                    switch (mode)
                    {
                        case Callbacks.Licensing2.LicenseKind.OwnContact:
                            result = await AppShell.AppDelegate.LicenseManager().ValidateLicenseKeyAsync(
                                licenseKeyString: license.k(),
                                iConsentPassword: license.r(),
                                iConsentID: null,
                                contactAddress: license.o())
                                    .ConfigureAwait(
                                        continueOnCapturedContext: false);
                            break;
                        // Unlike the other two validation calls, this one does not use
                        // ConfigureAwait(false), so its continuation resumes on the captured
                        // context.
                        case Callbacks.Licensing2.LicenseKind.DefaultContact:
                            result = await AppShell.AppDelegate.LicenseManager().ValidateLicenseKeyAsync(
                                licenseKeyString: license.k(),
                                iConsentPassword: license.r(),
                                iConsentID: null,
                                contactAddress: App.StringTables.StringCache.bq());
                            break;
                    }
                    break;
            }

            // The default kind validates with a null contact address whatever the reason; because
            // this runs after the switch, if the default value equals one of the cases above, this
            // call replaces that result.
            if (mode == default(Callbacks.Licensing2.LicenseKind))
            {
                result = await AppShell.AppDelegate.LicenseManager().ValidateLicenseKeyAsync(
                    licenseKeyString: license.k(),
                    iConsentPassword: license.r(),
                    iConsentID: null,
                    contactAddress: null)
                        .ConfigureAwait(
                            continueOnCapturedContext: false);
            }

            // Same is computed from whichever result was chosen above.
            return
                (New: result,
                Same: license.D() == result.c());
        }
        #endregion Tasks

        #region Windows

        /// <summary>
        /// Restores windows from the workspace saved for the running squad and, if no workspace was
        /// found or no window is open afterwards, opens a window based on the current collector
        /// sessions; any exception goes to an error dialog instead of propagating.
        /// </summary>
        internal static async System.Threading.Tasks.Task RunAsync(bool requireCollectorId)
        {
            try
            {
                // Without a controller there is no squad or session to restore from, so nothing is
                // opened.
                if (AppShell.AppDelegate.Controller() == null)
                {
                    return;
                }

                var squad = await AppShell.AppDelegate.Controller().GetRunningSquadAsync();

                var workspace = HubServer.WorkspaceLayoutStore.LoadWorkspaceForSquad(squad);

                if (workspace != null)
                {
                    var layout = HubServer.WorkspaceLayoutStore.ReadWindowLayout(workspace);

                    foreach (var traceWindow in layout.TraceWindows.Where(
                        predicate: (arg) => arg.SessionID != null))
                    {
                        // In mode c, once two trace windows exist, further layout entries are
                        // skipped; the list is read on each pass, so windows opened by this loop
                        // count toward the two.
                        if (AppShell.AppDelegate.LicenseStatus().D() ==
                            Seldevel.Licensing.LicenseStatusMode.c &&
                            AppShell.AppDelegate.TraceWindowList().Count >= 2)
                        {
                            continue;
                        }

                        if (requireCollectorId)
                        {
                            string collectorID = await AppShell.AppDelegate.Controller()
                                .GetCollectorIDBySessionIDAsync(
                                    sessionID: traceWindow.SessionID);

                            if (collectorID == null)
                            {
                                continue;
                            }
                        }

                        // Passes the saved layout entry and createIfMissing false, unlike the
                        // fallback below, which passes no entry and true.
                        await AppShell.AppDelegate.OpenTraceWindowAsync(
                            sessionId: traceWindow.SessionID,
                            traceWindow: traceWindow,
                            createIfMissing: false);
                    }

                    foreach (var summaryWindow in layout.SummaryWindows.Where(
                        predicate: (arg) => arg.SummaryUniqueID != null))
                    {
                        // Summary windows from the layout are opened only in pro mode; otherwise
                        // each entry is passed over.
                        if (AppShell.AppDelegate.LicenseStatus().IsProMode())
                        {
                            await AppShell.AppDelegate.OpenSummaryWindowAsync(
                                summaryId: summaryWindow.SummaryUniqueID,
                                summaryWindow: summaryWindow);
                        }
                    }
                }

                // The fallback also runs when a workspace existed but no window ended up open, for
                // example when every layout entry was skipped.
                if ((workspace == null) ||
                    (AppShell.AppDelegate.WindowList().Count == 0))
                {
                    if (AppShell.AppDelegate.Controller().CollectorCount() > 0)
                    {
                        var sessions = AppShell.AppDelegate.Controller().GetCollectorSessionData();

                        // More than one session in pro mode gets a summary window; a single
                        // session, or several outside pro mode, falls through to the trace window
                        // branch below.
                        if (sessions.Count() > 1 &&
                            AppShell.AppDelegate.LicenseStatus().IsProMode())
                        {
                            await AppShell.AppDelegate.CreateSummaryWindowAsync();
                        }
                        else if (sessions.Any())
                        {
                            // Picks the first session not already shown by an open trace window;
                            // when every session has one, the else branch calls
                            // GetOrCreateTraceWindowAsync instead.
                            var firstSession = sessions.FirstOrDefault(
                                predicate: (c) =>
                                    !AppShell.AppDelegate.TraceWindowList().Any(
                                        predicate: (sw) =>
                                            sw.SessionID == c.SessionID));

                            if (firstSession != null)
                            {
                                await AppShell.AppDelegate.OpenTraceWindowAsync(
                                    sessionId: firstSession.SessionID,
                                    traceWindow: null,
                                    createIfMissing: true);
                            }
                            else
                            {
                                await AppShell.AppDelegate.GetOrCreateTraceWindowAsync();
                            }
                        }
                    }
                    else if (AppShell.AppDelegate.WindowList().Count == 0)
                    {
                        await AppShell.AppDelegate.GetOrCreateTraceWindowAsync();
                    }
                }
            }
            catch (System.Exception exception)
            {
                TraceWindows.ExceptionReporter.Instance.ShowErrorDialog(
                    exception);
            }
        }
        #endregion Windows
    }
}
