using System.Threading.Tasks;
using AppKit;
using AppShell;
using Strings = LocalizationResources.Strings;

namespace TraceWindows
{
    /// <summary>
    /// The first question of an exception report: send a support ticket about the error (true) or quit the
    /// application (false). Shown as a sheet on the window the error happened in, else as a modal alert.
    /// </summary>
    public static class ConfirmationPrompt
    {
        public static Task<bool> A(string message, NSWindow window)
        {
            return AlertPresenter.ShowAlertAsync(window, null, NSAlertStyle.Critical, AppDelegate.a(), message,
                AlertChoice<bool>.Create(Strings.SupportTicketDialogSendNow, true),
                AlertChoice<bool>.Create(Strings.MenuAppQuit, false));
        }
    }
}
