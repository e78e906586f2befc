using AppKit;

namespace AppShell
{
    /// <summary>
    /// The modal choice alert under its other name: see <see cref="AlertPresenter.Show{T}(string, string, NSAlertStyle, AlertChoice{T}[])"/>.
    /// </summary>
    public static class AlertHelper
    {
        public static T Show<T>(string title, string message, NSAlertStyle style, params AlertChoice<T>[] choices)
            => AlertPresenter.Show(title, message, style, choices);
    }
}
