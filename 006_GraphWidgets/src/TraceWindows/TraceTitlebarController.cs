using System;
using AppKit;
using CoreGraphics;
using IxdaRex.Mac;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.ViewModel;

namespace TraceWindows
{
    /// <summary>
    /// The titlebar accessory of a trace or summary window: it holds the window's control panel and the
    /// freeware banner shown when a free licence limits what the window may do.
    /// </summary>
    public class TraceTitlebarController : NSTitlebarAccessoryViewController
    {
        private readonly ControlPanelController controlPanel;

        public TraceTitlebarController(GridType gridType, DisplaySettings displaySettings, GraphTabViewModel configuration)
        {
            controlPanel = new ControlPanelController(gridType, displaySettings, configuration);
            LayoutAttribute = NSLayoutAttribute.Bottom;
        }

        public ControlPanelController GetControlPanel() => controlPanel;

        [System.Reflection.Obfuscation(Exclude = true)]
        public new TitlebarView View
        {
            get => (TitlebarView)base.View;
            set => base.View = value;
        }

        public override void LoadView()
        {
            var view = new TitlebarView();
            view.AddSubview(controlPanel.View);
            view.AddSubview(view.FreeWareBanner);
            View = view;
        }

        /// <summary>The accessory's view: the control panel over a banner that is hidden until shown.</summary>
        public class TitlebarView : NSView
        {
            public TitlebarView() : base(new CGRect(0, 0, 800, 62))
            {
            }

            public Banner FreeWareBanner { get; } = new Banner();
        }

        /// <summary>A notice bar that shows a message until closed.</summary>
        public class Banner : NoticeBar
        {
            public void Show(string message)
            {
                Value = message;
                Hidden = false;
                AlphaValue = 1;
            }

            public void Close()
            {
                Hidden = true;
                AlphaValue = 0;
            }
        }
    }
}
