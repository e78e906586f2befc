using AppKit;

namespace AppShell
{
    public static partial class AlertPresenter
    {
        /// <summary>A modal information alert with the message only (a notice that something was done).</summary>
        public static void A(string message) => Show(message, NSAlertStyle.Informational);
    }
}
