using System;
using AppKit;
using AppShell;
using CoreGraphics;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The device discovery window: one window holding a <see cref="DeviceDiscoveryView"/>, kept in
    /// AppDelegate.DeviceDiscoveryWindow while open so a second request brings it to the front.
    /// Closing it stops a running discovery.
    /// </summary>
    public class DeviceDiscoveryWindowController : NSWindowController
    {
        private static readonly CGRect InitialFrame = new CGRect(0, 0, 760, 520);

        public DeviceDiscoveryWindowController()
            : base(new NSWindow(InitialFrame, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable, NSBackingStore.Buffered, false))
        {
            DiscoveryView = new DeviceDiscoveryView { Frame = new CGRect(0, 0, InitialFrame.Width, InitialFrame.Height) };
            Window.Title = StringConstants.WINDOW_TITLE;
            Window.ReleasedWhenClosed = false;
            Window.ContentView = DiscoveryView;
            Window.WillClose += Window_WillClose;
        }

        public DeviceDiscoveryView DiscoveryView { get; }

        /// <summary>Shows the discovery window, creating it on first use.</summary>
        public static DeviceDiscoveryWindowController ShowWindow()
        {
            var controller = AppDelegate.DeviceDiscoveryWindow;
            if (controller == null)
            {
                controller = new DeviceDiscoveryWindowController();
                AppDelegate.DeviceDiscoveryWindow = controller;
                controller.Window.Center();
            }
            controller.Window.MakeKeyAndOrderFront(controller);
            return controller;
        }

        private void Window_WillClose(object sender, EventArgs e)
        {
            if (DiscoveryView.ViewModel.Running)
                _ = DiscoveryView.ViewModel.CancelRunDiscoveryAsync();
            if (AppDelegate.DeviceDiscoveryWindow == this)
                AppDelegate.DeviceDiscoveryWindow = null;
        }
    }
}
