using System;
using AppKit;
using CoreGraphics;

namespace IxdaRex.Mac
{
    /// <summary>
    /// A strip across the top of a trace window's content with a message and a link text; a click on it calls
    /// <see cref="ViewTappedAction"/>. The base of the maintenance and cloud-connect bars.
    /// </summary>
    public abstract class StatusBarStrip : NSView
    {
        private readonly NSTextField messageLabel;
        private readonly NSTextField linkLabel;

        protected StatusBarStrip() : base(new CGRect(0, 0, 400, 30))
        {
            messageLabel = NSTextField.CreateLabel(string.Empty);
            messageLabel.Frame = new CGRect(8, 6, 280, 18);
            messageLabel.AutoresizingMask = NSViewResizingMask.WidthSizable;
            linkLabel = NSTextField.CreateLabel(string.Empty);
            linkLabel.Frame = new CGRect(292, 6, 100, 18);
            linkLabel.AutoresizingMask = NSViewResizingMask.MinXMargin;
            AddSubview(messageLabel);
            AddSubview(linkLabel);
            AddGestureRecognizer(new NSClickGestureRecognizer(() => ViewTappedAction?.Invoke()));
        }

        /// <summary>Called when the user clicks the bar.</summary>
        public Action ViewTappedAction { get; set; }

        protected string Message
        {
            get => messageLabel.StringValue;
            set => messageLabel.StringValue = value ?? string.Empty;
        }

        protected string Link
        {
            get => linkLabel.StringValue;
            set => linkLabel.StringValue = value ?? string.Empty;
        }
    }

    /// <summary>The bar telling that the maintenance (updates) period has ended or ends soon.</summary>
    public class MaintenanceBar : StatusBarStrip
    {
        public string MaintenanceStatusLabel => Message;

        public string MaintenanceStatusLabelLinkLabel => Link;

        public void SetMaintenanceStatusBarLabel(string text) => Message = text;

        public void SetMaintenanceStatusBarLinkLabel(string text) => Link = text;
    }

    /// <summary>The bar telling the state of the cloud connection (subscription, capacity).</summary>
    public class CloudConnectBar : StatusBarStrip
    {
        public string CloudConnectStatusLabel => Message;

        public string CloudConnectStatusLinkLabel => Link;

        public void SetCloudConnectStatusBarLabel(string text) => Message = text;

        public void SetCloudConnectStatusBarLinkLabel(string text) => Link = text;
    }
}
