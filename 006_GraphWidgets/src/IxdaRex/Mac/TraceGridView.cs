/*
 * Stacks an optional search bar, an optional notice bar and a scroll view from the top of a
 * flipped view. Hidden bars take no space, and the scroll view fills whatever height remains. The
 * show and hide methods change a bar's Hidden flag and animate frames through UpdateLayout using
 * the views' animators over 0.35 seconds. When the animation completes, LayoutSubviews settles the
 * final frames. ScrollView, NoticeBarView and TargetSearchView must be assigned before any of
 * these methods or a resize runs.
 */
using System;
using System.Reflection;
using CoreGraphics;
using Foundation;
using AppKit;
using AppShell;
using HubServer;

namespace IxdaRex.Mac
{
    [Obfuscation(ApplyToMembers = true)]
    public class TraceGridView : NSView
    {
        private NSScrollView scrollView;
        private TraceGridTableView tableView;
        private NoticeBar noticeBarView;
        private SearchBarView targetSearchView;

        public override bool IsFlipped => true;

        public NSScrollView ScrollView { get => scrollView; set => scrollView = value; }
        public TraceGridTableView TableView { get => tableView; set => tableView = value; }
        public NoticeBar NoticeBarView { get => noticeBarView; set => noticeBarView = value; }
        public SearchBarView TargetSearchView { get => targetSearchView; set => targetSearchView = value; }

        public void ShowNoticeBar(string message)
        {
            // The message is updated even when the bar is already visible; only a hidden bar is
            // animated in.
            NoticeBarView.Value = message;
            if (NoticeBarView.Hidden)
            {
                // The bar is unhidden before the animation so UpdateLayout already reserves its 26
                // points, and its alpha fades to 1 from the 0 set when it was last hidden.
                NoticeBarView.Hidden = false;
                NSAnimationContext.RunAnimation((options) =>
                {
                    options.Duration = 0.35;
                    UpdateLayout(options);
                    NoticeBarView.AlphaValue = 1;
                }, LayoutSubviews);
            }
        }

        public void HideNoticeBar()
        {
            if (!NoticeBarView.Hidden)
            {
                NSAnimationContext.RunAnimation((options) =>
                {
                    options.Duration = 0.35;
                    UpdateLayout(options);
                }, () =>
                {
                    // Alpha goes back to 0 after the animation, so the next ShowNoticeBar fades in
                    // from transparent.
                    NoticeBarView.Hidden = true;
                    NoticeBarView.AlphaValue = 0;
                    LayoutSubviews();
                });
            }
        }

        public void ShowSearchWindow()
        {
            if (TargetSearchView.Hidden)
            {
                TargetSearchView.Hidden = false;
                NSAnimationContext.RunAnimation((options) =>
                {
                    options.Duration = 0.35;
                    UpdateLayout(options);
                }, () =>
                {
                    LayoutSubviews();
                    // Focus moves to the search field only after the animation finishes.
                    TargetSearchView.SearchField.BecomeFirstResponder();
                });
            }
        }

        public void HideSearchWindow(bool quick = false)
        {
            if (!TargetSearchView.Hidden)
            {
                // The quick path skips the animation and applies the final layout at once. Both
                // paths clear the first responder of the window found through
                // AppDelegate.FindPingWindow, and do nothing there if that window is absent.
                if(quick)
                {
                    TargetSearchView.Hidden = true;
                    AppDelegate.FindPingWindow()?.Window?.MakeFirstResponder(null);
                    LayoutSubviews();
                }
                else
                {
                    NSAnimationContext.RunAnimation((options) =>
                    {
                        options.Duration = 0.35;
                        UpdateLayout(options);
                    }, () =>
                    {
                        TargetSearchView.Hidden = true;
                        AppDelegate.FindPingWindow()?.Window?.MakeFirstResponder(null);
                        LayoutSubviews();
                    });
                }
            }
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            LayoutSubviews();
        }

        private void UpdateLayout(NSAnimationContext context)
        {            
            // Uses the same arithmetic as LayoutSubviews but goes through each view's animator, so
            // frame changes animate inside the RunAnimation block. For example, a height of 400
            // with both bars shown gives the search bar 0–30, the notice bar 30–56, and the scroll
            // view y 56 with height 344.
            float offsetY = 0f;
            nfloat height = Bounds.Height;
            if (!TargetSearchView.Hidden)
            {
                (TargetSearchView.Animator as SearchBarView).Frame = new CGRect(0, offsetY, Bounds.Width, 30);
                offsetY += 30;
                height -= 30;
            }

            if (!NoticeBarView.Hidden)
            {
                (NoticeBarView.Animator as NoticeBar).Frame = new CGRect(0, offsetY, Bounds.Width, 26);
                offsetY += 26;
                height -= 26;
            }

            (ScrollView.Animator as NSScrollView).Frame = new CGRect(0, offsetY, Bounds.Width, height);
        }

        /// <summary>
        /// Sets frames directly, without animation; runs on resize and after each animation
        /// completes.
        /// </summary>
        private void LayoutSubviews()
        {
            float offsetY = 0f;
            nfloat height = Bounds.Height;
            if (!TargetSearchView.Hidden)
            {
                TargetSearchView.Frame = new CGRect(0, offsetY, Bounds.Width, 30);
                offsetY += 30;
                height -= 30;
            }
            
            if (!NoticeBarView.Hidden)
            {
                NoticeBarView.Frame = new CGRect(0, offsetY, Bounds.Width, 26);
                offsetY += 26;
                height -= 26;
            }

            ScrollView.Frame = new CGRect(0, offsetY, Bounds.Width, height);
        }
    }
}
