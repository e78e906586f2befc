/*
 * Fluent extension methods that add diagnostics to an ExceptionBundle: system state, per-thread
 * stack traces, a screenshot and a zipped copy of the master data file. Each one catches its own
 * failures, so collecting this information never throws to the caller. Only the stack-trace method
 * records a failure, by storing the exception text in place of the traces. WithMasterDataFile
 * returns a Task instead of the bundle, so it cannot be chained and has to be awaited.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using App.StringTables;
using AppShell;
using TraceWindows;
using Seldevel.ExceptionManagement;

namespace GraphWidgets {
    public static class ExceptionBundleExtensions {
        public static ExceptionBundle WithSystemState(this ExceptionBundle bundle) {
            // Existing non-empty system state is kept; it is only filled when it is missing or
            // empty.
            if (bundle.SystemState == null || bundle.SystemState.Count == 0) {
                try {
                    bundle.SetSystemState(VersionInfo.C());
                } catch (Exception) {
                }
            }
            return bundle;
        }

        public static ExceptionBundle WithThreadStackTraces(this ExceptionBundle bundle) {
            try {
                bundle.ThreadStackTraces = HP.a();
            } catch (Exception InnerException) {
                // On failure, the exception text becomes the only entry, under a fixed key, so the
                // field is never left unset.
                bundle.ThreadStackTraces = new Dictionary<string, string[]>() { { StringCache.FF(), new string[] { InnerException.ToString() } } };
            }
            return bundle;
        }

        public static ExceptionBundle WithScreenshot(this ExceptionBundle bundle)
        {
            try {
                // When no window is found the screenshot stays as it was.
                TraceWindow app = AppDelegate.FindPingWindow()?.Window;

                if (app != null) {
                    bundle.Screenshot = app != null ? GQ.A(app) : null;
                }
            } catch {
            }
            return bundle;
        }

        public static async Task WithMasterDataFile(this ExceptionBundle bundle) {
            try {
                if (AppDelegate.B() != null) {
                    bundle.ZippedMasterFile = await AppDelegate.B().GetMasterDataFileCopyAsync();
                }
            } catch {
            }
        }
    }
}
