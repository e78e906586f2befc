using AppKit;

namespace TraceWindows
{
    /// <summary>A short help note shown over a view of a window (a limit of the edition, a hint).</summary>
    public static class HelpPopover
    {
        /// <summary>Shows <paramref name="text"/> on the window of <paramref name="source"/> (on its own without a window).</summary>
        public static void Show(string text, NSView source)
        {
            var note = new NSAlert
            {
                MessageText = text ?? string.Empty,
                AlertStyle = NSAlertStyle.Informational
            };
            var window = source?.Window;
            if (window != null)
                note.BeginSheet(window);
            else
                note.RunModal();
        }
    }
}
