/*
 * Reads and writes a single true/false flag kept in a file under the local-domain Application
 * Support folder. Reading needs no privileges. The flag is read only when HelperClient.B() or
 * AppDelegate.J() is true; otherwise the alert counts as enabled. Writing goes through macOS
 * Authorization: the value is written to a temp file, then three privileged commands run in order
 * against the setting's directory, the temp file and target path, and the target path. After each
 * command Check is called, so a cancelled prompt stops the remaining steps silently, while other
 * failures show an error dialog.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using App.StringTables;
using AppShell;
using Foundation;
using HubServer;
using Security;
using TraceWindows;

namespace GraphWidgets {
    public static class LaunchAlertSettings {
        private const string SettingKey = "launch_executable_alert_enabled";

        private static string SettingFilePath {
            get {
                // Takes the first Local-domain Application Support directory and appends a fixed
                // folder and file name.
                return Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.Local, true)[0], StringCache.Fc(), StringCache.FD());
            }
        }

        public static bool IsLaunchExecutableAlertEnabled() {
            try {
                if (HelperClient.B() || AppDelegate.J()) {
                    try {
                        // A missing file, or any read error caught just below, yields false.
                        if (File.Exists(SettingFilePath)) {

                            using (var s = new FileStream(SettingFilePath, FileMode.Open, FileAccess.Read)) {
                                using (var sr = new StreamReader(s, Encoding.UTF8)) {
                                    var setting = sr.ReadToEnd();

                                    // Trimming and lowercasing allow surrounding whitespace and
                                    // any casing in the file.
                                    return setting.Trim().ToLowerInvariant() == StringCache.Fd();
                                }
                            }
                        }
                    }
                    catch {
                    }

                    return false;
                }

                // When neither condition holds, the alert is enabled without looking at the file.
                return true;
            } catch (Exception ex) {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }

            return false;
        }

        public static void SetLaunchExecutableAlertEnabled(bool enabled) {
            try {
                var auth = Authorization.Create(AuthorizationFlags.InteractionAllowed | AuthorizationFlags.ExtendRights | AuthorizationFlags.PreAuthorize);
                var dir = Path.GetDirectoryName(SettingFilePath);

                var status = (AuthorizationStatus)auth.ExecuteWithPrivileges(StringCache.dH(), AuthorizationFlags.Defaults, new[] { StringCache.dh(), dir });
                // A cancelled authorization becomes OperationCanceledException, which is caught
                // without a dialog; no later step runs.
                Check(ref status);

                var tempFile = Path.GetTempFileName();
                // bool.ToString gives "True" or "False", and lowercasing stores "true" or "false",
                // the same casing the reader compares in.
                var rawData = enabled.ToString(CultureInfo.InvariantCulture).ToLowerInvariant();
                File.WriteAllText(tempFile, rawData);

                // The temp file is written without privileges, then handed to a privileged command
                // together with the protected target path.
                status = (AuthorizationStatus)auth.ExecuteWithPrivileges(StringCache.dc(), AuthorizationFlags.Defaults, new[] { StringCache.dC(), tempFile, SettingFilePath });
                Check(ref status);

                status = (AuthorizationStatus)auth.ExecuteWithPrivileges(StringCache.dI(), AuthorizationFlags.Defaults, new[] { StringCache.FE(), SettingFilePath });
                Check(ref status);
            }
            catch (OperationCanceledException) {
            }
            catch (Exception ex) {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        private static string ResolvedDataPath = StringResources.D(StringCache.dN());

        /// <summary>
        /// Canceled maps to OperationCanceledException so callers can treat it as a quiet abort;
        /// any other non-success status throws an Exception whose message ends with the status
        /// name.
        /// </summary>
        private static void Check(ref AuthorizationStatus status) {
            if (status == AuthorizationStatus.Canceled) {
                throw new OperationCanceledException();
            }
            if (status != AuthorizationStatus.Success) {
                throw new Exception(StringCache.Fe() + status.ToString());
            }
        }
    }
}
