// Stand-in for macOS AppKit (the host, not available here): responders, views, view controllers, windows
// and window controllers. Views keep their frames, subviews and flags; a frame change resizes subviews by
// their autoresizing masks and marks the view for layout; a window lays out its views when it is shown and
// after each main-loop turn while visible. Closing a window asks WindowShouldClose and the delegate, then
// raises WillClose. Drawing calls do nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        public NSResponder(IntPtr handle)
        {
        }

        public virtual NSResponder NextResponder { get; set; }

        public virtual NSMenu Menu { get; set; }

        public virtual bool AcceptsFirstResponder() => false;
        public virtual bool BecomeFirstResponder() => true;
        public virtual bool ResignFirstResponder() => true;

        // Unhandled events go up the responder chain.
        public virtual void KeyDown(NSEvent theEvent) => NextResponder?.KeyDown(theEvent);
        public virtual void KeyUp(NSEvent theEvent) => NextResponder?.KeyUp(theEvent);
        public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
        public virtual void MouseUp(NSEvent theEvent) => NextResponder?.MouseUp(theEvent);
        public virtual void MouseDragged(NSEvent theEvent) => NextResponder?.MouseDragged(theEvent);
        public virtual void MouseMoved(NSEvent theEvent) => NextResponder?.MouseMoved(theEvent);
        public virtual void MouseEntered(NSEvent theEvent) => NextResponder?.MouseEntered(theEvent);
        public virtual void MouseExited(NSEvent theEvent) => NextResponder?.MouseExited(theEvent);
        public virtual void RightMouseDown(NSEvent theEvent) => NextResponder?.RightMouseDown(theEvent);
        public virtual void ScrollWheel(NSEvent theEvent) => NextResponder?.ScrollWheel(theEvent);
        public virtual void FlagsChanged(NSEvent theEvent) => NextResponder?.FlagsChanged(theEvent);
        public virtual bool PerformKeyEquivalent(NSEvent theEvent) => false;
        public virtual void CancelOperation(NSObject sender) => (NextResponder as NSResponder)?.CancelOperation(sender);
    }

    public class NSView : NSResponder
    {
        private readonly List<NSView> subviews = new List<NSView>();
        private readonly List<NSGestureRecognizer> gestureRecognizers = new List<NSGestureRecognizer>();
        private CGRect frame;
        private CGRect bounds;
        private NSWindow window;
        private bool hidden;

        public NSView()
        {
        }

        public NSView(CGRect frameRect)
        {
            frame = frameRect;
            bounds = new CGRect(0, 0, frameRect.Width, frameRect.Height);
        }

        public NSView(IntPtr handle) : base(handle)
        {
        }

        public virtual CGRect Frame
        {
            get => frame;
            set
            {
                var oldSize = frame.Size;
                frame = value;
                bounds = new CGRect(bounds.X, bounds.Y, value.Width, value.Height);
                if (oldSize.Width != value.Width || oldSize.Height != value.Height)
                {
                    if (AutoresizesSubviews)
                        ResizeSubviewsWithOldSize(oldSize);
                    NeedsLayout = true;
                    PostsFrameChanged();
                }
            }
        }

        public virtual CGRect Bounds
        {
            get => bounds;
            set => bounds = value;
        }

        public NSView Superview { get; private set; }

        public virtual NSView[] Subviews
        {
            get => subviews.ToArray();
            set
            {
                foreach (var v in subviews.ToArray())
                    v.RemoveFromSuperview();
                foreach (var v in value ?? Array.Empty<NSView>())
                    AddSubview(v);
            }
        }

        public NSWindow Window => window ?? Superview?.Window;

        public override NSResponder NextResponder
        {
            get => base.NextResponder ?? (NSResponder)Superview ?? window;
            set => base.NextResponder = value;
        }

        public virtual bool IsFlipped => false;

        public bool Hidden
        {
            get => hidden;
            set
            {
                hidden = value;
                NeedsDisplay = true;
            }
        }

        public bool IsHiddenOrHasHiddenAncestor => hidden || (Superview?.IsHiddenOrHasHiddenAncestor ?? false);

        public nfloat AlphaValue { get; set; } = 1;

        public bool NeedsDisplay { get; set; }

        public bool NeedsLayout { get; set; }

        public bool NeedsUpdateConstraints { get; set; }

        public bool AutoresizesSubviews { get; set; } = true;

        public NSViewResizingMask AutoresizingMask { get; set; }

        public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

        public bool WantsLayer { get; set; }
        public bool CanDrawConcurrently { get; set; }

        public CALayer Layer { get; set; }

        public string Identifier { get; set; }

        public string ToolTip { get; set; }

        public virtual nint Tag { get; set; }

        public bool PostsFrameChangedNotifications { get; set; }

        public NSAppearance Appearance { get; set; }

        public NSAppearance EffectiveAppearance => Appearance ?? Superview?.EffectiveAppearance ?? Window?.EffectiveAppearance ?? NSApplication.SharedApplication.EffectiveAppearance;

        public NSFocusRingType FocusRingType { get; set; }

        public NSGestureRecognizer[] GestureRecognizers => gestureRecognizers.ToArray();

        // Changes made through the animator take effect at once (nothing animates here).
        public virtual NSObject Animator => this;

        public CGRect VisibleRect() => bounds;

        public string[] RegisteredDragTypes { get; private set; } = Array.Empty<string>();

        public event EventHandler FrameChanged;

        private void PostsFrameChanged()
        {
            if (PostsFrameChangedNotifications)
                FrameChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void SetWindow(NSWindow w)
        {
            var old = Window;
            window = w;
            if (old != Window)
                PropagateWindowChange();
        }

        private void PropagateWindowChange()
        {
            ViewDidMoveToWindow();
            foreach (var v in subviews.ToArray())
                v.PropagateWindowChange();
        }

        public virtual void AddSubview(NSView aView)
        {
            if (aView == null)
                throw new ArgumentNullException(nameof(aView));
            aView.RemoveFromSuperview();
            var oldWindow = aView.Window;
            subviews.Add(aView);
            aView.Superview = this;
            aView.ViewDidMoveToSuperview();
            if (oldWindow != aView.Window)
                aView.PropagateWindowChange();
            DidAddSubview(aView);
            NeedsLayout = true;
        }

        public virtual void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
        {
            AddSubview(aView);
            subviews.Remove(aView);
            var i = otherView == null ? -1 : subviews.IndexOf(otherView);
            if (place == NSWindowOrderingMode.Below)
                subviews.Insert(i < 0 ? 0 : i, aView);
            else
                subviews.Insert(i < 0 ? subviews.Count : i + 1, aView);
        }

        public virtual void WillRemoveSubview(NSView subview) { }
        public virtual void DidAddSubview(NSView subview) { }
        public virtual void ViewDidMoveToSuperview() { }
        public virtual void ViewDidMoveToWindow() { }

        public virtual void RemoveFromSuperview()
        {
            var parent = Superview;
            if (parent == null)
                return;
            var oldWindow = Window;
            parent.WillRemoveSubview(this);
            parent.subviews.Remove(this);
            Superview = null;
            ViewDidMoveToSuperview();
            if (oldWindow != Window)
                PropagateWindowChange();
            parent.NeedsLayout = true;
        }

        public void ReplaceSubviewWith(NSView oldView, NSView newView)
        {
            var i = subviews.IndexOf(oldView);
            if (i < 0)
                return;
            AddSubview(newView);
            subviews.Remove(newView);
            subviews.Insert(i, newView);
            oldView.RemoveFromSuperview();
        }

        public bool IsDescendantOf(NSView aView)
        {
            for (var v = this; v != null; v = v.Superview)
                if (v == aView)
                    return true;
            return false;
        }

        public virtual void SetFrameSize(CGSize newSize) => Frame = new CGRect(frame.Location, newSize);

        public virtual void SetFrameOrigin(CGPoint newOrigin) => Frame = new CGRect(newOrigin, frame.Size);

        public void SetBoundsSize(CGSize newSize) => bounds = new CGRect(bounds.Location, newSize);

        public void SetBoundsOrigin(CGPoint newOrigin) => bounds = new CGRect(newOrigin, bounds.Size);

        // Resizes each subview by its autoresizing mask for the change from the old size to the current one.
        public virtual void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            foreach (var v in subviews.ToArray())
                v.ResizeWithOldSuperviewSize(oldSize);
        }

        public virtual void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            if (Superview == null || AutoresizingMask == NSViewResizingMask.NotSizable)
                return;
            var size = Superview.frame.Size;
            var r = frame;
            nfloat dw = size.Width - oldSize.Width, dh = size.Height - oldSize.Height;
            Distribute(ref r, dw, true);
            Distribute(ref r, dh, false);
            Frame = r;
        }

        private void Distribute(ref CGRect r, nfloat delta, bool horizontal)
        {
            var m = AutoresizingMask;
            var minFlex = horizontal ? m.HasFlag(NSViewResizingMask.MinXMargin) : m.HasFlag(NSViewResizingMask.MinYMargin);
            var sizeFlex = horizontal ? m.HasFlag(NSViewResizingMask.WidthSizable) : m.HasFlag(NSViewResizingMask.HeightSizable);
            var maxFlex = horizontal ? m.HasFlag(NSViewResizingMask.MaxXMargin) : m.HasFlag(NSViewResizingMask.MaxYMargin);
            var parts = (minFlex ? 1 : 0) + (sizeFlex ? 1 : 0) + (maxFlex ? 1 : 0);
            if (parts == 0 || delta == 0)
                return;
            var share = delta / parts;
            if (horizontal)
            {
                if (minFlex)
                    r.X += share;
                if (sizeFlex)
                    r.Width = NMath.Max(0, r.Width + share);
            }
            else
            {
                // y grows upwards unless the superview is flipped
                var flipped = Superview?.IsFlipped ?? false;
                var lowFlex = flipped ? minFlex : minFlex;
                if (lowFlex)
                    r.Y += share;
                if (sizeFlex)
                    r.Height = NMath.Max(0, r.Height + share);
            }
        }

        public virtual void Layout()
        {
            NeedsLayout = false;
        }

        // Lays out this view and its subviews that need it, top down.
        public void LayoutSubtreeIfNeeded()
        {
            if (NeedsLayout)
                Layout();
            NeedsLayout = false;
            foreach (var v in subviews.ToArray())
                v.LayoutSubtreeIfNeeded();
        }

        public virtual void UpdateConstraints() => NeedsUpdateConstraints = false;

        public void UpdateConstraintsForSubtreeIfNeeded()
        {
            if (NeedsUpdateConstraints)
                UpdateConstraints();
            foreach (var v in subviews.ToArray())
                v.UpdateConstraintsForSubtreeIfNeeded();
        }

        public virtual void ViewWillDraw() { }
        public virtual void DrawRect(CGRect dirtyRect) { }
        public virtual void ViewDidChangeEffectiveAppearance() { }
        public virtual void ViewWillMoveToWindow(NSWindow newWindow) { }
        public virtual void UpdateTrackingAreas() { }

        public void Display() => NeedsDisplay = false;
        public void DisplayIfNeeded() => NeedsDisplay = false;
        public void SetNeedsDisplayInRect(CGRect invalidRect) => NeedsDisplay = true;

        // The deepest visible view at the point (in the superview's coordinates), or null.
        public virtual NSView HitTest(CGPoint aPoint)
        {
            if (hidden || !Contains(frame, aPoint))
                return null;
            var local = new CGPoint(aPoint.X - frame.X + bounds.X, aPoint.Y - frame.Y + bounds.Y);
            for (var i = subviews.Count - 1; i >= 0; i--)
            {
                var hit = subviews[i].HitTest(local);
                if (hit != null)
                    return hit;
            }
            return this;
        }

        private static bool Contains(CGRect r, CGPoint p) => p.X >= r.X && p.Y >= r.Y && p.X < r.X + r.Width && p.Y < r.Y + r.Height;

        public CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView) => Translate(aPoint, aView, this);

        public CGPoint ConvertPointToView(CGPoint aPoint, NSView aView) => Translate(aPoint, this, aView);

        public CGRect ConvertRectFromView(CGRect aRect, NSView aView) => new CGRect(ConvertPointFromView(aRect.Location, aView), aRect.Size);

        public CGRect ConvertRectToView(CGRect aRect, NSView aView) => new CGRect(ConvertPointToView(aRect.Location, aView), aRect.Size);

        private static CGPoint Translate(CGPoint p, NSView from, NSView to)
        {
            var a = Origin(from);
            var b = Origin(to);
            return new CGPoint(p.X + a.X - b.X, p.Y + a.Y - b.Y);
        }

        // The view's bounds origin in window coordinates (no flipping is modelled).
        private static CGPoint Origin(NSView v)
        {
            nfloat x = 0, y = 0;
            for (; v != null; v = v.Superview)
            {
                x += v.frame.X - v.bounds.X;
                y += v.frame.Y - v.bounds.Y;
            }
            return new CGPoint(x, y);
        }

        public virtual NSMenu MenuForEvent(NSEvent theEvent) => Menu;

        public void RegisterForDraggedTypes(string[] newTypes) => RegisteredDragTypes = (string[])newTypes.Clone();

        public void UnregisterDraggedTypes() => RegisteredDragTypes = Array.Empty<string>();

        public virtual NSDragOperation DraggingEntered(NSDraggingInfo sender) => NSDragOperation.None;
        public virtual NSDragOperation DraggingUpdated(NSDraggingInfo sender) => DraggingEntered(sender);
        public virtual void DraggingExited(NSDraggingInfo sender) { }
        public virtual void DraggingEnded(NSDraggingInfo sender) { }
        public virtual bool PrepareForDragOperation(NSDraggingInfo sender) => true;
        public virtual bool PerformDragOperation(NSDraggingInfo sender) => false;
        public virtual void ConcludeDragOperation(NSDraggingInfo sender) { }

        // A drop of the dragging info on this view, in AppKit's order; true when the view took it.
        public bool Drop(NSDraggingInfo info)
        {
            if (DraggingEntered(info) == NSDragOperation.None)
            {
                DraggingExited(info);
                return false;
            }
            if (DraggingUpdated(info) == NSDragOperation.None || !PrepareForDragOperation(info) || !PerformDragOperation(info))
            {
                DraggingExited(info);
                return false;
            }
            ConcludeDragOperation(info);
            return true;
        }

        public void AddGestureRecognizer(NSGestureRecognizer gestureRecognizer)
        {
            gestureRecognizers.Add(gestureRecognizer);
            gestureRecognizer.View = this;
        }

        public void RemoveGestureRecognizer(NSGestureRecognizer gestureRecognizer)
        {
            gestureRecognizers.Remove(gestureRecognizer);
            gestureRecognizer.View = null;
        }

        public void AddTrackingArea(NSTrackingArea trackingArea) { }
        public void RemoveTrackingArea(NSTrackingArea trackingArea) { }

        public NSTrackingArea[] TrackingAreas() => Array.Empty<NSTrackingArea>();

        public NSLayoutConstraint[] Constraints { get; private set; } = Array.Empty<NSLayoutConstraint>();

        public void AddConstraint(NSLayoutConstraint constraint) => Constraints = Constraints.Append(constraint).ToArray();

        public void AddConstraints(NSLayoutConstraint[] constraints) => Constraints = Constraints.Concat(constraints).ToArray();

        public void RemoveConstraints(NSLayoutConstraint[] constraints) => Constraints = Constraints.Except(constraints).ToArray();

        public void ScrollPoint(CGPoint aPoint) => bounds = new CGRect(aPoint, bounds.Size);

        public bool ScrollRectToVisible(CGRect aRect) => true;

        public void LockFocus() { }
        public void UnlockFocus() { }

        public NSBitmapImageRep BitmapImageRepForCachingDisplayInRect(CGRect rect) => new NSBitmapImageRep(rect.Size);

        public void CacheDisplay(CGRect rect, NSBitmapImageRep bitmapImageRep) { }

        public NSData DataWithPdfInsideRect(CGRect rect) => NSData.FromArray(Array.Empty<byte>());
    }

    public enum NSWindowOrderingMode : long
    {
        Below = -1,
        Out = 0,
        Above = 1,
    }

    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
        {
            Rect = rect;
            Options = options;
        }

        public CGRect Rect { get; }
        public NSTrackingAreaOptions Options { get; }
    }

    [Flags]
    public enum NSTrackingAreaOptions : ulong
    {
        MouseEnteredAndExited = 0x01,
        MouseMoved = 0x02,
        CursorUpdate = 0x04,
        ActiveWhenFirstResponder = 0x10,
        ActiveInKeyWindow = 0x20,
        ActiveInActiveApp = 0x40,
        ActiveAlways = 0x80,
        AssumeInside = 0x100,
        InVisibleRect = 0x200,
        EnabledDuringMouseDrag = 0x400,
    }

    public class NSLayoutConstraint : NSObject
    {
        public bool Active { get; set; }
        public nfloat Constant { get; set; }
    }

    public class NSViewController : NSResponder
    {
        private NSView view;
        private readonly List<NSViewController> children = new List<NSViewController>();

        public NSViewController()
        {
        }

        public NSViewController(IntPtr handle) : base(handle)
        {
        }

        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull)
        {
        }

        // The view, loaded (LoadView, then ViewDidLoad) when first asked for.
        public virtual NSView View
        {
            get
            {
                if (view == null)
                {
                    LoadView();
                    if (view == null)
                        view = new NSView(new CGRect(0, 0, 480, 270));
                    ViewDidLoad();
                }
                return view;
            }
            set
            {
                view = value;
                if (view != null)
                    view.NextResponder = this;
            }
        }

        public bool IsViewLoaded => view != null;

        public virtual string Title { get; set; }

        public NSObject RepresentedObject { get; set; }

        public NSViewController ParentViewController { get; private set; }

        public NSViewController[] ChildViewControllers => children.ToArray();

        public NSViewController PresentingViewController { get; private set; }

        public CGSize PreferredContentSize { get; set; }

        public virtual void LoadView() { }
        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void ViewDidDisappear() { }
        public virtual void ViewWillLayout() { }
        public virtual void ViewDidLayout() { }
        public virtual void UpdateViewConstraints() { }

        public void AddChildViewController(NSViewController childViewController)
        {
            childViewController.ParentViewController = this;
            children.Add(childViewController);
        }

        public void RemoveFromParentViewController()
        {
            ParentViewController?.children.Remove(this);
            ParentViewController = null;
        }

        // Presents the controller's view in a sheet window over this controller's window.
        public void PresentViewControllerAsSheet(NSViewController viewController)
        {
            var sheet = new NSWindow(new CGRect(CGPoint.Empty, viewController.View.Frame.Size), NSWindowStyle.Titled, NSBackingStore.Buffered, false)
            {
                ContentViewController = viewController,
            };
            viewController.PresentingViewController = this;
            View.Window?.BeginSheet(sheet, null);
        }

        public void DismissViewController(NSViewController viewController)
        {
            var w = viewController.View.Window;
            if (w?.SheetParent != null)
                w.SheetParent.EndSheet(w);
            else
                w?.Close();
            viewController.PresentingViewController = null;
        }

        internal void Appear()
        {
            ViewWillAppear();
            ViewDidAppear();
        }

        internal void Disappear()
        {
            ViewWillDisappear();
            ViewDidDisappear();
        }
    }

    public delegate bool NSObjectPredicate(NSObject sender);

    public class NSWindowDelegate : NSObject
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;
        public virtual void WillClose(NSNotification notification) { }
        public virtual void DidResize(NSNotification notification) { }
        public virtual void DidMove(NSNotification notification) { }
        public virtual void DidBecomeKey(NSNotification notification) { }
        public virtual void DidResignKey(NSNotification notification) { }
        public virtual void DidBecomeMain(NSNotification notification) { }
        public virtual void DidResignMain(NSNotification notification) { }
        public virtual void DidMiniaturize(NSNotification notification) { }
        public virtual void DidDeminiaturize(NSNotification notification) { }
        public virtual void WillEnterFullScreen(NSNotification notification) { }
        public virtual void DidEnterFullScreen(NSNotification notification) { }
        public virtual void WillExitFullScreen(NSNotification notification) { }
        public virtual void DidExitFullScreen(NSNotification notification) { }
        public virtual void DidChangeOcclusionState(NSNotification notification) { }
        public virtual CGSize WillResize(NSWindow sender, CGSize toFrameSize) => toFrameSize;
    }

    public class NSWindow : NSResponder
    {
        private static long orderCounter;
        private NSView contentView;
        private NSViewController contentViewController;
        private CGRect frame;
        private bool visible;
        private bool closed;
        private NSWindow attachedSheet;
        private Action<NSModalResponse> sheetCompletion;
        private readonly List<NSWindow> childWindows = new List<NSWindow>();
        private readonly List<NSTitlebarAccessoryViewController> titlebarAccessories = new List<NSTitlebarAccessoryViewController>();

        public NSWindow() : this(new CGRect(0, 0, 480, 270), NSWindowStyle.Titled, NSBackingStore.Buffered, false)
        {
        }

        public NSWindow(IntPtr handle) : this()
        {
        }

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
            StyleMask = aStyle;
            frame = contentRect;
            contentView = new NSView(new CGRect(0, 0, contentRect.Width, contentRect.Height));
            contentView.SetWindow(this);
            NSApplication.SharedApplication.Register(this);
        }

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool defer, NSScreen screen)
            : this(contentRect, aStyle, bufferingType, defer)
        {
        }

        internal long OrderStamp { get; private set; }

        internal nint? ModalCode { get; set; }

        public NSWindowStyle StyleMask { get; set; }

        public virtual string Title { get; set; } = string.Empty;

        public string Subtitle { get; set; }

        public string RepresentedFilename { get; set; }

        public NSUrl RepresentedUrl { get; set; }

        public NSWindowTitleVisibility TitleVisibility { get; set; }

        public bool TitlebarAppearsTransparent { get; set; }

        public NSColor BackgroundColor { get; set; }

        public bool HasShadow { get; set; } = true;

        public bool IsOpaque { get; set; } = true;

        public nfloat AlphaValue { get; set; } = 1;

        public nint Level { get; set; }

        public bool ReleasedWhenClosed { get; set; } = true;

        public bool IsReleasedWhenClosed => ReleasedWhenClosed;

        public bool AutorecalculatesKeyViewLoop { get; set; }

        public bool MovableByWindowBackground { get; set; }

        public bool HidesOnDeactivate { get; set; }

        public bool Restorable { get; set; }

        public bool DocumentEdited { get; set; }

        public bool ShowsToolbarButton { get; set; }

        public bool PreventsApplicationTerminationWhenModal { get; set; } = true;

        public string FrameAutosaveName { get; private set; }

        public bool SetFrameAutosaveName(string frameName)
        {
            FrameAutosaveName = frameName;
            return true;
        }

        public NSWindowCollectionBehavior CollectionBehavior { get; set; }

        public NSWindowOcclusionState OcclusionState => visible && !IsMiniaturized ? NSWindowOcclusionState.Visible : 0;

        public NSAppearance Appearance { get; set; }

        public NSAppearance EffectiveAppearance => Appearance ?? NSApplication.SharedApplication.EffectiveAppearance;

        public NSScreen Screen => visible ? NSScreen.MainScreen : null;

        public CGSize MinSize { get; set; }

        public CGSize MaxSize { get; set; } = new CGSize(float.MaxValue, float.MaxValue);

        public CGSize ContentMinSize { get; set; }

        public CGSize ContentMaxSize { get; set; } = new CGSize(float.MaxValue, float.MaxValue);

        public nint WindowNumber => (nint)Handle;

        public NSToolbar Toolbar { get; set; }

        public NSWindowController WindowController { get; set; }

        public NSObjectPredicate WindowShouldClose { get; set; }

        public virtual NSWindowDelegate Delegate { get; set; }

        public event EventHandler WillClose;
        public event EventHandler DidResize;
        public event EventHandler DidMove;
        public event EventHandler DidBecomeKey;
        public event EventHandler DidResignKey;
        public event EventHandler DidBecomeMain;
        public event EventHandler DidResignMain;
        public event EventHandler DidMiniaturize;
        public event EventHandler DidDeminiaturize;
        public event EventHandler DidEnterFullScreen;
        public event EventHandler DidExitFullScreen;
        public event EventHandler DidChangeOcclusionState;

        public virtual bool CanBecomeKeyWindow => StyleMask.HasFlag(NSWindowStyle.Titled) || StyleMask == NSWindowStyle.Borderless && false;

        public virtual bool CanBecomeMainWindow => CanBecomeKeyWindow;

        public bool IsVisible => visible;

        public bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;

        public bool IsMainWindow => NSApplication.SharedApplication.MainWindow == this;

        public bool IsMiniaturized { get; private set; }

        public bool IsZoomed { get; private set; }

        public bool IsSheet { get; private set; }

        public NSWindow SheetParent { get; private set; }

        public NSWindow AttachedSheet => attachedSheet;

        public NSWindow[] Sheets => attachedSheet == null ? Array.Empty<NSWindow>() : new[] { attachedSheet };

        public NSWindow ParentWindow { get; set; }

        public NSWindow[] ChildWindows => childWindows.ToArray();

        public NSResponder FirstResponder { get; private set; }

        public NSView InitialFirstResponder { get; set; }

        public NSButtonCell DefaultButtonCell { get; set; }

        public virtual NSView ContentView
        {
            get => contentView;
            set
            {
                contentView?.SetWindow(null);
                contentView = value;
                if (value != null)
                {
                    value.RemoveFromSuperview();
                    value.Frame = new CGRect(0, 0, frame.Width, frame.Height);
                    value.SetWindow(this);
                }
            }
        }

        public virtual NSViewController ContentViewController
        {
            get => contentViewController;
            set
            {
                contentViewController = value;
                if (value != null)
                {
                    var size = value.View.Frame.Size;
                    if (frame.Width == 0 && frame.Height == 0)
                        frame = new CGRect(frame.Location, size);
                    ContentView = value.View;
                    value.View.NextResponder = value;
                    value.NextResponder = this;
                }
            }
        }

        public CGRect Frame => frame;

        public CGRect ContentLayoutRect => new CGRect(0, 0, frame.Width, frame.Height);

        public void SetFrame(CGRect frameRect, bool display)
        {
            var resized = frameRect.Width != frame.Width || frameRect.Height != frame.Height;
            var moved = frameRect.X != frame.X || frameRect.Y != frame.Y;
            frame = frameRect;
            if (resized)
            {
                if (contentView != null)
                    contentView.Frame = new CGRect(0, 0, frameRect.Width, frameRect.Height);
                Delegate?.DidResize(Note("NSWindowDidResizeNotification"));
                DidResize?.Invoke(this, EventArgs.Empty);
            }
            if (moved)
            {
                Delegate?.DidMove(Note("NSWindowDidMoveNotification"));
                DidMove?.Invoke(this, EventArgs.Empty);
            }
            if (display)
                LayoutIfNeeded();
        }

        public void SetFrame(CGRect frameRect, bool display, bool animate) => SetFrame(frameRect, display);

        public void SetFrameOrigin(CGPoint aPoint) => SetFrame(new CGRect(aPoint, frame.Size), false);

        // Places the window's top-left corner at the point (screen coordinates, y upwards).
        public void SetFrameTopLeftPoint(CGPoint aPoint) => SetFrame(new CGRect(aPoint.X, aPoint.Y - frame.Height, frame.Width, frame.Height), false);

        // The top-left point for the next cascaded window.
        public CGPoint CascadeTopLeftFromPoint(CGPoint topLeftPoint)
        {
            if (topLeftPoint.X == 0 && topLeftPoint.Y == 0)
                return new CGPoint(frame.X, frame.Y + frame.Height);
            SetFrameTopLeftPoint(topLeftPoint);
            return new CGPoint(topLeftPoint.X + 20, topLeftPoint.Y - 20);
        }

        public void SetContentSize(CGSize aSize) => SetFrame(new CGRect(frame.X, frame.Y, aSize.Width, aSize.Height), false);

        public CGRect FrameRectFor(CGRect contentRect) => contentRect;

        public CGRect ContentRectFor(CGRect frameRect) => frameRect;

        // A rect in the window's coordinates moved to screen coordinates (by the window's origin).
        public CGRect ConvertRectToScreen(CGRect aRect) => new CGRect(aRect.X + frame.X, aRect.Y + frame.Y, aRect.Width, aRect.Height);

        public CGRect ConvertRectFromScreen(CGRect aRect) => new CGRect(aRect.X - frame.X, aRect.Y - frame.Y, aRect.Width, aRect.Height);

        public void Center()
        {
            var screen = NSScreen.MainScreen.VisibleFrame;
            SetFrameOrigin(new CGPoint(screen.X + (screen.Width - frame.Width) / 2, screen.Y + (screen.Height - frame.Height) * 2 / 3));
        }

        private NSNotification Note(string name) => new NSNotification(new NSString(name), this);

        public virtual void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderFront(sender);
            MakeKeyWindow();
        }

        public virtual void MakeKeyWindow()
        {
            if (!CanBecomeKeyWindow)
                return;
            NSApplication.SharedApplication.WindowBecameKey(this);
            BecomeKeyWindow();
        }

        public void MakeMainWindow()
        {
            if (CanBecomeMainWindow)
                NSApplication.SharedApplication.WindowBecameKey(this);
        }

        public virtual void OrderFront(NSObject sender)
        {
            OrderStamp = System.Threading.Interlocked.Increment(ref orderCounter);
            if (visible)
                return;
            closed = false;
            var firstShow = true;
            contentViewController?.ViewWillAppear();
            visible = true;
            IsMiniaturized = false;
            if (firstShow && FirstResponder == null && InitialFirstResponder != null)
                MakeFirstResponder(InitialFirstResponder);
            contentView?.UpdateConstraintsForSubtreeIfNeeded();
            LayoutIfNeeded();
            contentViewController?.ViewDidAppear();
            Delegate?.DidChangeOcclusionState(Note("NSWindowDidChangeOcclusionStateNotification"));
            DidChangeOcclusionState?.Invoke(this, EventArgs.Empty);
        }

        public void OrderFrontRegardless() => OrderFront(null);

        public void OrderBack(NSObject sender) => OrderFront(sender);

        public virtual void OrderOut(NSObject sender)
        {
            if (!visible)
                return;
            contentViewController?.ViewWillDisappear();
            visible = false;
            NSApplication.SharedApplication.WindowOrderedOut(this, false);
            contentViewController?.ViewDidDisappear();
            Delegate?.DidChangeOcclusionState(Note("NSWindowDidChangeOcclusionStateNotification"));
            DidChangeOcclusionState?.Invoke(this, EventArgs.Empty);
        }

        public void OrderWindow(NSWindowOrderingMode place, nint relativeTo)
        {
            if (place == NSWindowOrderingMode.Out)
                OrderOut(null);
            else
                OrderFront(null);
        }

        public virtual void BecomeKeyWindow()
        {
            Delegate?.DidBecomeKey(Note("NSWindowDidBecomeKeyNotification"));
            DidBecomeKey?.Invoke(this, EventArgs.Empty);
        }

        public virtual void ResignKeyWindow()
        {
            Delegate?.DidResignKey(Note("NSWindowDidResignKeyNotification"));
            DidResignKey?.Invoke(this, EventArgs.Empty);
        }

        public virtual void BecomeMainWindow()
        {
            Delegate?.DidBecomeMain(Note("NSWindowDidBecomeMainNotification"));
            DidBecomeMain?.Invoke(this, EventArgs.Empty);
        }

        public virtual void ResignMainWindow()
        {
            Delegate?.DidResignMain(Note("NSWindowDidResignMainNotification"));
            DidResignMain?.Invoke(this, EventArgs.Empty);
        }

        // The close button: asks WindowShouldClose (or the delegate), then closes.
        public virtual void PerformClose(NSObject sender)
        {
            if (WindowShouldClose != null ? !WindowShouldClose(this) : Delegate != null && !Delegate.WindowShouldClose(this))
                return;
            Close();
        }

        // Closes with no questions: WillClose goes to the delegate and the handlers, and the window leaves the screen.
        public virtual void Close()
        {
            if (closed)
                return;
            closed = true;
            if (attachedSheet != null)
                EndSheet(attachedSheet, NSModalResponse.Abort);
            Delegate?.WillClose(Note("NSWindowWillCloseNotification"));
            WillClose?.Invoke(this, EventArgs.Empty);
            var wasVisible = visible;
            if (visible)
            {
                contentViewController?.ViewWillDisappear();
                visible = false;
                contentViewController?.ViewDidDisappear();
            }
            foreach (var child in childWindows.ToArray())
                child.Close();
            ParentWindow?.childWindows.Remove(this);
            if (NSApplication.SharedApplication.ModalWindow == this)
                NSApplication.SharedApplication.AbortModal();
            NSApplication.SharedApplication.WindowOrderedOut(this, wasVisible);
        }

        public void PerformMiniaturize(NSObject sender) => Miniaturize(sender);

        public void Miniaturize(NSObject sender)
        {
            if (IsMiniaturized)
                return;
            IsMiniaturized = true;
            Delegate?.DidMiniaturize(Note("NSWindowDidMiniaturizeNotification"));
            DidMiniaturize?.Invoke(this, EventArgs.Empty);
        }

        public void Deminiaturize(NSObject sender)
        {
            if (!IsMiniaturized)
                return;
            IsMiniaturized = false;
            Delegate?.DidDeminiaturize(Note("NSWindowDidDeminiaturizeNotification"));
            DidDeminiaturize?.Invoke(this, EventArgs.Empty);
        }

        public void PerformZoom(NSObject sender) => Zoom(sender);

        public void Zoom(NSObject sender)
        {
            IsZoomed = !IsZoomed;
            if (IsZoomed)
                SetFrame(NSScreen.MainScreen.VisibleFrame, true);
        }

        public void ToggleFullScreen(NSObject sender)
        {
            var entering = !StyleMask.HasFlag(NSWindowStyle.FullScreenWindow);
            if (entering)
            {
                Delegate?.WillEnterFullScreen(Note("NSWindowWillEnterFullScreenNotification"));
                StyleMask |= NSWindowStyle.FullScreenWindow;
                SetFrame(NSScreen.MainScreen.Frame, true);
                Delegate?.DidEnterFullScreen(Note("NSWindowDidEnterFullScreenNotification"));
                DidEnterFullScreen?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Delegate?.WillExitFullScreen(Note("NSWindowWillExitFullScreenNotification"));
                StyleMask &= ~NSWindowStyle.FullScreenWindow;
                Delegate?.DidExitFullScreen(Note("NSWindowDidExitFullScreenNotification"));
                DidExitFullScreen?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool MakeFirstResponder(NSResponder aResponder)
        {
            if (FirstResponder == aResponder)
                return true;
            if (FirstResponder != null && !FirstResponder.ResignFirstResponder())
                return false;
            if (aResponder != null && (!aResponder.AcceptsFirstResponder() || !aResponder.BecomeFirstResponder()))
            {
                FirstResponder = this;
                return false;
            }
            FirstResponder = aResponder ?? this;
            return true;
        }

        // Lays out the content view's subtree where needed.
        public void LayoutIfNeeded()
        {
            contentView?.LayoutSubtreeIfNeeded();
            foreach (var t in titlebarAccessories)
                t.View.LayoutSubtreeIfNeeded();
        }

        public void UpdateConstraintsIfNeeded() => contentView?.UpdateConstraintsForSubtreeIfNeeded();

        public void Display() => contentView?.Display();

        public void DisplayIfNeeded() => contentView?.DisplayIfNeeded();

        public bool ViewsNeedDisplay { get; set; }

        public void InvalidateShadow() { }

        // Attaches the sheet; the completion runs when it ends (EndSheet).
        public void BeginSheet(NSWindow sheetWindow, Action<NSModalResponse> completionHandler)
        {
            attachedSheet = sheetWindow;
            sheetWindow.SheetParent = this;
            sheetWindow.IsSheet = true;
            sheetCompletion = completionHandler;
            sheetWindow.MakeKeyAndOrderFront(this);
        }

        public void BeginCriticalSheet(NSWindow sheetWindow, Action<NSModalResponse> completionHandler) => BeginSheet(sheetWindow, completionHandler);

        public void EndSheet(NSWindow sheetWindow) => EndSheet(sheetWindow, NSModalResponse.Stop);

        public void EndSheet(NSWindow sheetWindow, NSModalResponse returnCode)
        {
            if (attachedSheet != sheetWindow)
                return;
            attachedSheet = null;
            sheetWindow.SheetParent = null;
            sheetWindow.IsSheet = false;
            var done = sheetCompletion;
            sheetCompletion = null;
            sheetWindow.OrderOut(this);
            done?.Invoke(returnCode);
            if (visible)
                MakeKeyWindow();
        }

        public void AddChildWindow(NSWindow childWin, NSWindowOrderingMode place)
        {
            childWindows.Add(childWin);
            childWin.ParentWindow = this;
        }

        public void RemoveChildWindow(NSWindow childWin)
        {
            childWindows.Remove(childWin);
            childWin.ParentWindow = null;
        }

        public NSTitlebarAccessoryViewController[] TitlebarAccessoryViewControllers => titlebarAccessories.ToArray();

        public void AddTitlebarAccessoryViewController(NSTitlebarAccessoryViewController childViewController) => titlebarAccessories.Add(childViewController);

        public void RemoveTitlebarAccessoryViewControllerAtIndex(nint index) => titlebarAccessories.RemoveAt((int)index);

        public NSButton StandardWindowButton(NSWindowButton b) => new NSButton();

        // A key press sent to the window: local event monitors first, then key equivalents down the view tree,
        // then the first responder's chain.
        public void SendEvent(NSEvent theEvent)
        {
            theEvent = NSEvent.Filter(theEvent);
            if (theEvent == null)
                return;
            if (theEvent.Type == NSEventType.KeyDown)
            {
                if (contentView != null && PerformKeyEquivalentDown(contentView, theEvent))
                    return;
                (FirstResponder ?? this).KeyDown(theEvent);
            }
            else if (theEvent.Type == NSEventType.LeftMouseDown)
            {
                var hit = contentView?.HitTest(theEvent.LocationInWindow);
                (hit ?? (NSResponder)this).MouseDown(theEvent);
            }
        }

        private static bool PerformKeyEquivalentDown(NSView view, NSEvent e)
        {
            if (view.PerformKeyEquivalent(e))
                return true;
            foreach (var v in view.Subviews)
                if (PerformKeyEquivalentDown(v, e))
                    return true;
            return false;
        }

        public override void KeyDown(NSEvent theEvent)
        {
            // Escape ends an attached sheet or cancels.
            if (theEvent.KeyCode == 53)
                CancelOperation(this);
        }

        public NSImage MiniwindowImage { get; set; }

        public void SaveFrameUsingName(string name) { }

        public bool SetFrameUsingName(string name) => false;

        public string StringWithSavedFrame => $"{(double)frame.X} {(double)frame.Y} {(double)frame.Width} {(double)frame.Height}";
    }

    public class NSPanel : NSWindow
    {
        public NSPanel()
        {
        }

        public NSPanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
            : base(contentRect, aStyle, bufferingType, deferCreation)
        {
        }

        public bool FloatingPanel { get; set; }
        public bool BecomesKeyOnlyIfNeeded { get; set; }
    }

    public class NSToolbar : NSObject
    {
        public bool Visible { get; set; } = true;
    }

    public class NSTitlebarAccessoryViewController : NSViewController
    {
        public NSLayoutAttribute LayoutAttribute { get; set; } = NSLayoutAttribute.Bottom;
        public bool FullScreenMinHeight { get; set; }
    }

    public class NSWindowController : NSResponder
    {
        private NSWindow window;

        public NSWindowController()
        {
        }

        public NSWindowController(IntPtr handle) : base(handle)
        {
        }

        public NSWindowController(NSWindow window)
        {
            Window = window;
        }

        public NSWindowController(string windowNibName)
        {
        }

        public virtual NSWindow Window
        {
            get
            {
                if (window == null)
                {
                    LoadWindow();
                    if (window != null)
                        WindowDidLoad();
                }
                return window;
            }
            set
            {
                window = value;
                if (value != null)
                    value.WindowController = this;
            }
        }

        public bool IsWindowLoaded => window != null;

        public NSViewController ContentViewController
        {
            get => Window?.ContentViewController;
            set
            {
                if (Window != null)
                    Window.ContentViewController = value;
            }
        }

        public bool ShouldCascadeWindows { get; set; } = true;

        public string WindowFrameAutosaveName { get; set; }

        public virtual void LoadWindow() { }

        public virtual void WindowDidLoad() { }

        public virtual void WindowWillLoad() { }

        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);

        public virtual void Close() => window?.Close();
    }

    public abstract class NSGestureRecognizer : NSObject
    {
        private readonly Action action;

        protected NSGestureRecognizer()
        {
        }

        protected NSGestureRecognizer(Action action)
        {
            this.action = action;
        }

        internal Action<NSGestureRecognizer> Handler { get; set; }

        public NSView View { get; internal set; }

        public bool Enabled { get; set; } = true;

        public NSObject Target { get; set; }

        public ObjCRuntime.Selector Action { get; set; }

        public CGPoint LocationInView(NSView view) => Location;

        internal CGPoint Location { get; set; }

        // The gesture happened (at the point in the view's coordinates): the action runs.
        public void Recognize(CGPoint location = default)
        {
            if (!Enabled)
                return;
            Location = location;
            if (action != null)
                action();
            else if (Handler != null)
                Handler(this);
            else if (Action != null)
                Action.TrySend(Target, out _, this);
        }
    }

    public class NSClickGestureRecognizer : NSGestureRecognizer
    {
        public NSClickGestureRecognizer()
        {
        }

        public NSClickGestureRecognizer(Action action) : base(action)
        {
        }

        public NSClickGestureRecognizer(Action<NSClickGestureRecognizer> action)
        {
            Handler = g => action((NSClickGestureRecognizer)g);
        }

        public nint NumberOfClicksRequired { get; set; } = 1;

        public nuint ButtonMask { get; set; } = 1;
    }

    public class NSAnimationContext : NSObject
    {
        private static readonly NSAnimationContext current = new NSAnimationContext();

        public static NSAnimationContext CurrentContext => current;

        public double Duration { get; set; }

        public bool AllowsImplicitAnimation { get; set; }

        public CAMediaTimingFunction TimingFunction { get; set; }

        // Nothing animates here: the changes take effect at once, then the completion runs.
        public static void RunAnimation(Action<NSAnimationContext> changes, Action completionHandler)
        {
            changes?.Invoke(current);
            completionHandler?.Invoke();
        }

        public static void RunAnimation(Action<NSAnimationContext> changes) => RunAnimation(changes, null);

        public static void BeginGrouping() { }
        public static void EndGrouping() { }
    }
}
