/*
 * Shows license-related modal alerts, picks a startup window from license mode and settings, and
 * applies licenses fetched from power-up URLs. HandlePowerUpUrl takes one of two paths: before the
 * app is initialized it creates a TaskCompletionSource that GetLicenseAsync awaits, and completes
 * it with the fetched license, or with null on failure; after initialization it applies the
 * license and then, on the main thread, asks for confirmation before applying a license whose mode
 * differs from the current one.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;
using System;
using System.Threading.Tasks;
using AppShell;
using Seldevel.Licensing;
using Panels;

namespace TraceWindows
{
	public class LicenseActivator
    {
        public static bool ConfirmClose()
        {
            var btnResult = NSAlert.WithMessage(AppDelegate.GetAppName(), Strings.DialogCloseButton, Strings.DialogCancelButton, null, Strings.PowerUpLaterMessage).RunModal();
            // RunModal's result is compared with DefaultReturn, so this is true only when the
            // first (Close) button is pressed.
            return btnResult == (nint)(int)NSAlertType.DefaultReturn;
        }

        public static bool ConfirmModeSwitch(LicenseStatusMode mode)
        {
            var btnResult = NSAlert.WithMessage(Strings.SwitchModeRestartTitle, Strings.DialogOkayButton, Strings.DialogCancelButton, null, Strings.SwitchModeRestartPrompt).RunModal();
            return btnResult == (nint)(int)NSAlertType.DefaultReturn;
        }

        public static void ShowStartupDialog(bool invokedByUser)
        {
            // Converted entitlements outside free mode get the countdown window, with its second
            // argument true only for the automatic startup call; otherwise the welcome window
            // opens on request, when ShowWelcomeScreen is positive or -2, or in free mode, and
            // nothing opens in any other case.
            if (AppDelegate.GetLicenseManager().GetMode() != LicenseStatusMode.Free && 
                AppDelegate.GetLicenseManager().GetEntitlementSource() == EntitlementSource.Converted)
                new LockedCountdownWindow(false, !invokedByUser).Show();
            else if (invokedByUser || AppDelegate.GetSettings().ShowWelcomeScreen > 0 || 
                     AppDelegate.GetSettings().ShowWelcomeScreen == -2 || AppDelegate.GetLicenseManager().IsFreeMode())
                new WelcomeWindow(!invokedByUser).Show();
        }

        private TaskCompletionSource<ILicense> pendingLicense;

        public async Task<ILicense> GetLicenseAsync()
        {
            // Callers wait here until a power-up URL received before initialization finishes; with
            // no such URL the result is null at once.
            if (pendingLicense != null)
                return await pendingLicense.Task;

            return null;
        }

        public async void HandlePowerUpUrl(Uri powerUpUri)
        {
            try
            {
                // if in non-zero splash window and app hasn't initialized, don't initialize, but set the initialzation
                //  task to respond to the deep link and expect the app to start normally
                if (!AppDelegate.IsInitialized2)
                {
                    // Created before the await so that GetLicenseAsync calls made during the fetch
                    // wait for this result rather than returning null.
                    pendingLicense = new TaskCompletionSource<ILicense>();
                    
                    var powerUpLicense = await AppDelegate.GetLicenseService().HandlePowerUpUrlAsync(powerUpUri);

                    AppDelegate.GetLicenseService().ApplyLicense(powerUpLicense.GetLicenseKey(), powerUpLicense.GetLicenseData());

                    pendingLicense.TrySetResult(powerUpLicense);
                }
                // otherwise initialize
                else
                {
                    var resp = await AppDelegate.GetLicenseService().HandlePowerUpUrlAsync(powerUpUri);

                    AppDelegate.GetLicenseService().ApplyLicense(resp.GetLicenseKey(), resp.GetLicenseData());
                    
                    // NSAlert and the app-level apply run on the main thread; this lambda runs
                    // outside the outer try, so cancellation is caught here.
                    AppDelegate.GetSharedInstance().InvokeOnMainThread(async () =>
                    {
                        try
                        {
                            if (AppDelegate.GetLicenseManager().GetMode() != resp.GetMode())
                            {
                                if (ConfirmModeSwitch(resp.GetMode()))
                                {
                                    await AppDelegate.ApplyLicenseAsync(resp);
                                }
                            }
                            else
                            {
                                await AppDelegate.ApplyLicenseAsync(resp);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Null-conditional because only the uninitialized path creates pendingLicense;
                // completing it with null releases waiting callers.
                pendingLicense?.TrySetResult(null);
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

    }
}
