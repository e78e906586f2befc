using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;

namespace TraceWindows
{
    /// <summary>
    /// The session manager window: a window holding the session table of a
    /// <see cref="SessionManagerController"/>. <see cref="B"/> is the window's controller (the loading
    /// sheet attaches to its window), <see cref="d"/> reloads the stored sessions. One is kept while
    /// its window is open, so showing it again brings it to the front and reloads.
    /// </summary>
    public class SessionListViewModel
    {
        private static SessionListViewModel current;

        private readonly SessionManagerController controller;
        private readonly NSWindowController windowController;

        public SessionListViewModel(SessionManagerController controller)
        {
            this.controller = controller;
            var window = new NSWindow(new CGRect(0, 0, 820, 420),
                NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable,
                NSBackingStore.Buffered, false)
            {
                ReleasedWhenClosed = false,
            };
            var scroll = new NSScrollView
            {
                Frame = new CGRect(0, 0, 820, 420),
                HasVerticalScroller = true,
                DocumentView = controller.SessionTable(),
            };
            window.ContentView = scroll;
            window.WillClose += (s, e) =>
            {
                controller.CancelLoadingIfRunning();
                if (current == this)
                    current = null;
            };
            windowController = new NSWindowController(window);
            controller.ViewModel(this);
        }

        public SessionManagerController Controller => controller;

        /// <summary>The session manager's window controller.</summary>
        public NSWindowController B() => windowController;

        /// <summary>Reloads the stored sessions into the table.</summary>
        public async void d()
        {
            try
            {
                await controller.LoadSessionsAsync();
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>Shows the session manager (creating it on first use) and loads the stored sessions.</summary>
        public static async Task<SessionListViewModel> ShowAsync()
        {
            if (current == null)
            {
                current = new SessionListViewModel(new SessionManagerController());
                current.windowController.Window.Center();
            }
            current.windowController.ShowWindow(current.windowController);
            await current.controller.LoadSessionsAsync();
            return current;
        }
    }
}
