/*
 * Wraps a content view for a sheet, stacking an optional bold title above it and a right-aligned
 * row of buttons below. The view is flipped, so y grows downward and the title sits at the top.
 * SetupButtons replaces the button row and wires each button to one TaskCompletionSource: the
 * close button cancels it and each action button sets its result. Layout, which also runs on
 * resize, places the buttons along the bottom edge.
 */
using AppKit;
using AppShell;
using CoreGraphics;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace IxdaRex.Mac
{
    [Obfuscation(ApplyToMembers = true)]
    public class CustomSheetContentViewWrapper : AppKit.NSView
    {
        private const float buttonHeight = 25;
        private const float buttonMargin = 10;

        private List<AppKit.NSButton> buttonViews = new List<AppKit.NSButton>();

        public override bool IsFlipped => true;

        private AppKit.NSTextView titleView;
        public AppKit.NSTextView TitleView { get => titleView; private set => titleView = value; }

        public CustomSheetContentViewWrapper(AppKit.NSView contentView, string title)
        {
            if (!String.IsNullOrEmpty(title))
            {
                TitleView = new AppKit.NSTextView();
                TitleView.BackgroundColor = AppKit.NSColor.Clear;
                TitleView.Value = title;
                TitleView.Editable = false;
                TitleView.TextStorage.ApplyFontTraits(AppKit.NSFontTraitMask.Bold, new Foundation.NSRange(0, TitleView.Value.Length));
                // The title occupies y 10 to 32, and the content is then moved to start at the
                // title's bottom; for example, a 300×200 content view ends up at y 32 with its
                // bottom at 232.
                TitleView.Frame = new CGRect(10, 10, contentView.Frame.Width, 22);
                var contentFrame = contentView.Frame;
                contentFrame.Y = TitleView.Frame.Bottom;
                contentView.Frame = contentFrame;
                AddSubview(TitleView);
            }
            AddSubview(contentView);
            // The height leaves room for the button row, so with that bottom of 232 the wrapper is
            // 232 + 25 + 10 = 267 tall. Without a title the content keeps its own origin.
            Frame = new CGRect(0, 0, contentView.Frame.Width, contentView.Frame.Bottom + buttonHeight + buttonMargin);
        }

        public void SetupButtons<T>(TaskCompletionSource<T> onResult, string closeText, params ActionButton<T>[] buttons)
        {
            // Old buttons are removed first, so calling SetupButtons again replaces the row
            // instead of adding to it.
            foreach (var b in buttonViews)
            {
                b.RemoveFromSuperview();
            }

            buttonViews.Clear();
            if (!String.IsNullOrEmpty(closeText))
            {
                var closeButton = new AppKit.NSButton();
                closeButton.Title = closeText;
                closeButton.BezelStyle = AppKit.NSBezelStyle.RegularSquare;
                closeButton.Activated += (sender, e) =>
                {
                    // The TrySet calls complete the task only once, so clicks after the first one
                    // on any button in the row change nothing.
                    onResult.TrySetCanceled();
                };
                buttonViews.Add(closeButton);
                AddSubview(closeButton);
            }


            // These are added after the close button, so the close button comes first in
            // buttonViews and ends up leftmost after Layout.
            foreach (var btn in buttons)
            {
                var button = new AppKit.NSButton();
                button.Title = btn.A();
                button.BezelStyle = AppKit.NSBezelStyle.RegularSquare;
                button.Activated += (sender, e) =>
                {
                    onResult.TrySetResult(btn.a());
                };
                buttonViews.Add(button);
                AddSubview(button);
            }

            Layout();
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            Layout();
        }

        public override void Layout()
        {
            // Despite its name, this is the row's y origin, 35 points above the bottom of the
            // frame.
            nfloat lastWidth = Frame.Height - buttonHeight - buttonMargin;
            nfloat currentLeft = Bounds.Width;
            // Walks from the last button back, placing each one 10 points left of the one after
            // it. With width 300 and fitted widths 80 then 60, the second button goes at x 230 and
            // the first at x 140.
            for (int i = buttonViews.Count - 1; i >= 0; i--)
            {
                buttonViews[i].SizeToFit();
                var tempWidth = buttonViews[i].Bounds.Width;
                buttonViews[i].Frame = new CGRect(currentLeft - buttonMargin - tempWidth, lastWidth, tempWidth, buttonHeight);
                currentLeft = buttonViews[i].Frame.Left;
            }
        }
    }
}
