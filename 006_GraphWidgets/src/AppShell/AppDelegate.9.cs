/*
 * Keeps the shared sentinel list in step with the cloud-connect controller, shows a three-choice
 * alert whose answer decides whether cloud settings are cleared, and routes startup URLs through
 * that alert. A small console logger puts a timestamp before each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.StringTables;
using AppKit;
using D;
using MagHubShared;
using TraceWindows;
using Seldevel.Controller;

namespace AppShell
{
    public partial class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// A null fetch leaves the current list untouched; otherwise the list is rebuilt with the
        /// local-machine entry first, the fetched entries next and the new-sentinel option last, so
        /// two fetched sentinels give four items.
        /// </summary>
        static async Task UpdateSentinelList(bool result)
        {
            var l = await CloudConnectController().GetSentinels();
            if (l == null)
                return;

            ClientSentinels.Clear();
            ClientSentinels.Add(LocalMachineSentinel);
            if (l != null)
                ClientSentinels.AddRange(l);
            ClientSentinels.Add(NewSentinelOption);
        }

        public static IClientSentinelInfo GetSentinelByName(string name)
        {
            // Matches names with case-sensitive ordinal equality and returns the first hit, or
            // null when nothing matches.
            return ClientSentinels.FirstOrDefault(x => x.Name.Equals(name));
        }

        async Task<bool> ConfirmAsync(string message = null)
        {
            // A null or empty message falls back to the default sign-out body.
            message = string.IsNullOrEmpty(message)
                ? DefaultSettings.Instance.SignOutAlertBodyGeneral : message;
            var choices = new List<AlertChoice<int>>();
            choices.Add(AlertChoice<int>.Create(LocalizationResources.Strings.ClearCloudSettingsAndSignInOtherAccount, 0));
            choices.Add(AlertChoice<int>.Create(LocalizationResources.Strings.DoNotStop, 1));
            choices.Add(AlertChoice<int>.Create(LocalizationResources.Strings.StopAndTurnOffCloudFeatures, 2));
            // The alert returns the value paired with the chosen button: 1 runs ClearSettings and
            // yields false, 0 clears the cloud-connect config and yields true, and any other value
            // yields false.
            switch (AlertHelper.Show(LocalizationResources.Strings.SignOutDialogTitle, message + System.Environment.NewLine, NSAlertStyle.Warning, choices.ToArray()))
            {
                case 1:
                    ClearSettings();
                    break;
                case 0:
                    await CloudConnectController().ClearCloudConnectConfigAsync();     // clears current (working) settings, signs out
                    return true;
            }
            return false;
        }

        public async Task ProcessStartupAsync(string url)
        {
            // Config or activation URLs are rejected with an error dialog and are not applied.
            if (MagHubConfigUrl.IsMagnetoConfigOrActivationUrl(url))
            {
                ExceptionReporter.Instance.ShowErrorDialog(new InvalidOperationException(LocalizationResources.Strings.CloudConnectControllerDeprecatedMessage));
                return;
            }

            // Short-circuit: the confirmation only appears when the sentinel is enabled, and a
            // disabled sentinel applies the URL directly.
            if (!await CloudConnectController().IsSentinelEnabledAsync() || 
                await ConfirmAsync(DefaultSettings.Instance.ConfigOrActivationUrlProceedDialogAccountsList))
            {
                if (CloudConnectController() != null)
                    await CloudConnectController().UseMagHubConfigUrlAsync(url, false);
            }
        }
    }

    public class ConsoleLogger
    {
        public static void Log(string message) => Console.WriteLine(DateTime.Now.ToString(StringCache.TimestampFormat()) + message);
        public static void LogFormat(string format, params object[] objs) => Console.WriteLine(DateTime.Now.ToString(StringCache.TimestampFormat()) + format, objs);
    }
}
