// Stand-in for macOS AppKit (the host, not available here): the application, its delegate, the workspace,
// screens, the status bar and events. NSApplication.Main/Run hands the launch to the delegate
// (WillFinishLaunching, DidFinishLaunching) and then runs the main-thread queue and timers until Terminate
// (which asks ApplicationShouldTerminate and calls WillTerminate). There is no screen: windows keep their
// state, and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSApplicationDelegate : NSObject
    {
        public virtual void WillFinishLaunching(NSNotification notification) { }
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillBecomeActive(NSNotification notification) { }
        public virtual void DidBecomeActive(NSNotification notification) { }
        public virtual void WillResignActive(NSNotification notification) { }
        public virtual void DidResignActive(NSNotification notification) { }
        public virtual void WillHide(NSNotification notification) { }
        public virtual void DidHide(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
        public virtual bool OpenFile(NSApplication sender, string filename) => false;
        public virtual void OpenFiles(NSApplication sender, string[] filenames)
        {
            foreach (var f in filenames)
                OpenFile(sender, f);
        }
        public virtual NSMenu ApplicationDockMenu(NSApplication sender) => null;
    }

    public class NSApplication : NSResponder
    {
        private static NSApplication shared;
        private readonly List<WeakReference<NSWindow>> windows = new List<WeakReference<NSWindow>>();
        private bool running;
        private bool terminated;
        private bool terminating;
        private NSWindow keyWindow;
        private NSWindow mainWindow;
        private readonly Stack<NSWindow> modalWindows = new Stack<NSWindow>();

        private NSApplication()
        {
        }

        public static bool CheckForIllegalCrossThreadCalls { get; set; } = true;

        public static bool IgnoreMissingAssembliesDuringRegistration { get; set; }

        // The shared application (the main thread is the one that calls Init or runs it).
        public static NSApplication SharedApplication
        {
            get
            {
                lock (typeof(NSApplication))
                {
                    if (shared == null)
                    {
                        shared = new NSApplication();
                        MainLoop.Idle += shared.LayoutWindows;
                    }
                    return shared;
                }
            }
        }

        // Makes the calling thread the main thread and creates the shared application.
        public static void Init()
        {
            MainLoop.Bind();
            _ = SharedApplication;
        }

        // The display cycle: visible windows lay out what needs it (nothing is drawn).
        private void LayoutWindows()
        {
            foreach (var w in Windows)
            {
                if (w.IsVisible)
                    w.LayoutIfNeeded();
            }
        }

        // Runs the shared application and, as NSApplicationMain never returns, ends the process when it is terminated.
        public static void Main(string[] args)
        {
            Init();
            SharedApplication.Run();
            Environment.Exit(0);
        }

        public NSApplicationDelegate Delegate { get; set; }

        public NSApplicationActivationPolicy ActivationPolicy { get; set; } = NSApplicationActivationPolicy.Regular;

        public bool Active { get; private set; }

        public bool Hidden { get; private set; }

        public bool Running => running;

        public NSMenu MainMenu { get; set; }

        public NSMenu WindowsMenu { get; set; }

        public NSMenu ServicesMenu { get; set; }

        public NSImage ApplicationIconImage { get; set; }

        public NSAppearance Appearance { get; set; }

        public NSAppearance EffectiveAppearance => Appearance ?? NSAppearance.CurrentAppearance;

        public NSDockTile DockTile { get; } = new NSDockTile();

        public NSWindow KeyWindow => keyWindow != null && keyWindow.IsVisible ? keyWindow : null;

        public NSWindow MainWindow => mainWindow != null && mainWindow.IsVisible ? mainWindow : null;

        public NSWindow ModalWindow => modalWindows.Count > 0 ? modalWindows.Peek() : null;

        public NSWindow[] Windows
        {
            get
            {
                lock (windows)
                {
                    windows.RemoveAll(w => !w.TryGetTarget(out _));
                    return windows.Select(w => w.TryGetTarget(out var t) ? t : null).Where(t => t != null).ToArray();
                }
            }
        }

        internal void Register(NSWindow window)
        {
            lock (windows)
                windows.Add(new WeakReference<NSWindow>(window));
        }

        internal void WindowBecameKey(NSWindow window)
        {
            if (keyWindow == window)
                return;
            var old = keyWindow;
            keyWindow = window;
            old?.ResignKeyWindow();
            if (window.CanBecomeMainWindow)
            {
                var oldMain = mainWindow;
                mainWindow = window;
                if (oldMain != null && oldMain != window)
                    oldMain.ResignMainWindow();
                window.BecomeMainWindow();
            }
        }

        // A window left the screen: the key and main status go to the front-most visible window left,
        // and the delegate may end the application after the last one.
        internal void WindowOrderedOut(NSWindow window, bool closing)
        {
            if (keyWindow == window)
            {
                keyWindow = null;
                window.ResignKeyWindow();
            }
            if (mainWindow == window)
            {
                mainWindow = null;
                window.ResignMainWindow();
            }
            var next = Windows.Where(w => w.IsVisible && w.CanBecomeKeyWindow).OrderByDescending(w => w.OrderStamp).FirstOrDefault();
            if (next != null)
                next.MakeKeyWindow();
            if (closing && running && !terminating && Windows.All(w => !w.IsVisible)
                && Delegate != null && Delegate.ApplicationShouldTerminateAfterLastWindowClosed(this))
                MainLoop.Post(() => Terminate(this));
        }

        // Launches (the delegate's WillFinishLaunching and DidFinishLaunching) and runs the main thread's
        // queue and timers until the application is terminated.
        public void Run()
        {
            Init();
            if (running)
                return;
            running = true;
            terminated = false;
            MainLoop.Post(FinishLaunching);
            MainLoop.Run(() => terminated, DateTime.MaxValue);
            running = false;
        }

        public void FinishLaunching()
        {
            Delegate?.WillFinishLaunching(new NSNotification(new NSString("NSApplicationWillFinishLaunchingNotification"), this));
            Delegate?.DidFinishLaunching(new NSNotification(new NSString("NSApplicationDidFinishLaunchingNotification"), this));
            ActivateIgnoringOtherApps(true);
        }

        // Asks the delegate; when it answers Now, calls WillTerminate and ends Run.
        public void Terminate(NSObject sender)
        {
            if (terminating || terminated)
                return;
            var reply = Delegate?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now;
            if (reply == NSApplicationTerminateReply.Now)
                FinishTerminating();
            else if (reply == NSApplicationTerminateReply.Later)
                terminating = true;
        }

        // The answer to a Later reply.
        public void ReplyToApplicationShouldTerminate(bool shouldTerminate)
        {
            if (!terminating)
                return;
            terminating = false;
            if (shouldTerminate)
                FinishTerminating();
        }

        private void FinishTerminating()
        {
            terminating = true;
            try
            {
                Delegate?.WillTerminate(new NSNotification(new NSString("NSApplicationWillTerminateNotification"), this));
            }
            finally
            {
                terminating = false;
                terminated = true;
                MainLoop.Wake();
            }
        }

        // Ends Run without asking anyone.
        public void Stop(NSObject sender)
        {
            terminated = true;
            MainLoop.Wake();
        }

        public void ActivateIgnoringOtherApps(bool flag)
        {
            if (Active)
                return;
            Delegate?.WillBecomeActive(new NSNotification(new NSString("NSApplicationWillBecomeActiveNotification"), this));
            Active = true;
            Hidden = false;
            Delegate?.DidBecomeActive(new NSNotification(new NSString("NSApplicationDidBecomeActiveNotification"), this));
        }

        public void Deactivate()
        {
            if (!Active)
                return;
            Delegate?.WillResignActive(new NSNotification(new NSString("NSApplicationWillResignActiveNotification"), this));
            Active = false;
            Delegate?.DidResignActive(new NSNotification(new NSString("NSApplicationDidResignActiveNotification"), this));
        }

        public void Hide(NSObject sender)
        {
            if (Hidden)
                return;
            Delegate?.WillHide(new NSNotification(new NSString("NSApplicationWillHideNotification"), this));
            Hidden = true;
            Deactivate();
            Delegate?.DidHide(new NSNotification(new NSString("NSApplicationDidHideNotification"), this));
        }

        public void Unhide(NSObject sender)
        {
            Hidden = false;
        }

        public void HideOtherApplications(NSObject sender)
        {
        }

        public void UnhideAllApplications(NSObject sender)
        {
        }

        // The user reopens the application (clicks its Dock icon).
        public void Reopen()
        {
            Delegate?.ApplicationShouldHandleReopen(this, Windows.Any(w => w.IsVisible));
        }

        public nint RequestUserAttention(NSRequestUserAttentionType type) => 0;

        public void CancelUserAttentionRequest(nint request)
        {
        }

        // Runs the window modally: the main queue goes on until StopModal/StopModalWithCode/AbortModal.
        public nint RunModalForWindow(NSWindow window)
        {
            modalWindows.Push(window);
            window.MakeKeyAndOrderFront(this);
            window.ModalCode = null;
            try
            {
                MainLoop.Run(() => window.ModalCode != null || terminated, DateTime.MaxValue);
            }
            finally
            {
                modalWindows.Pop();
            }
            return window.ModalCode ?? (nint)(long)NSModalResponse.Abort;
        }

        public void StopModal() => StopModalWithCode((nint)(long)NSModalResponse.Stop);

        public void StopModalWithCode(nint returnCode)
        {
            var modal = ModalWindow;
            if (modal != null)
                modal.ModalCode = returnCode;
            MainLoop.Wake();
        }

        public void AbortModal() => StopModalWithCode((nint)(long)NSModalResponse.Abort);

        public void BeginSheet(NSWindow sheet, NSWindow docWindow) => docWindow.BeginSheet(sheet, null);

        public void BeginSheet(NSWindow sheet, NSWindow docWindow, Action onEnded) => docWindow.BeginSheet(sheet, _ => onEnded?.Invoke());

        public void EndSheet(NSWindow sheet) => sheet.SheetParent?.EndSheet(sheet);

        public void EndSheet(NSWindow sheet, nint returnCode) => sheet.SheetParent?.EndSheet(sheet, (NSModalResponse)(long)returnCode);

        // Sends the action to the target (or, with none, to the key window's responders and the delegate).
        public bool SendAction(ObjCRuntime.Selector theAction, NSObject theTarget, NSObject sender)
        {
            if (theAction == null)
                return false;
            if (theTarget != null)
                return theAction.TrySend(theTarget, out _, sender);
            for (NSResponder r = KeyWindow?.FirstResponder ?? (NSResponder)KeyWindow; r != null; r = r.NextResponder)
            {
                if (theAction.TrySend(r, out _, sender))
                    return true;
                if (r is NSWindow w && w.Delegate != null && theAction.TrySend(w.Delegate, out _, sender))
                    return true;
            }
            return Delegate != null && theAction.TrySend(Delegate, out _, sender);
        }

        public void ActivateContextHelpMode(NSObject sender)
        {
        }

        public void OrderFrontStandardAboutPanel(NSObject sender)
        {
        }
    }

    public enum NSRequestUserAttentionType : ulong
    {
        CriticalRequest = 0,
        InformationalRequest = 10,
    }

    public class NSDockTile : NSObject
    {
        public string BadgeLabel { get; set; }
        public NSView ContentView { get; set; }
        public void Display() { }
    }

    public class NSAppearance : NSObject
    {
        public const string NameAqua = "NSAppearanceNameAqua";
        public const string NameDarkAqua = "NSAppearanceNameDarkAqua";
        public const string NameVibrantLight = "NSAppearanceNameVibrantLight";
        public const string NameVibrantDark = "NSAppearanceNameVibrantDark";

        private NSAppearance(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static NSAppearance CurrentAppearance { get; set; } = new NSAppearance(NameAqua);

        public static NSAppearance GetAppearance(NSString name) => new NSAppearance(name?.ToString());

        public static NSAppearance GetAppearance(string name) => new NSAppearance(name);

        public string FindBestMatch(string[] appearances) => appearances.FirstOrDefault(a => a == Name);
    }

    public class NSRunningApplication : NSObject
    {
        private readonly Process process;

        private NSRunningApplication(Process process, string bundleIdentifier)
        {
            this.process = process;
            BundleIdentifier = bundleIdentifier;
        }

        public static NSRunningApplication CurrentApplication { get; } =
            new NSRunningApplication(Process.GetCurrentProcess(), NSBundle.MainBundle.BundleIdentifier);

        public string BundleIdentifier { get; }

        public int ProcessIdentifier => process.Id;

        public string LocalizedName => process.ProcessName;

        public bool Terminated
        {
            get
            {
                try
                {
                    return process.HasExited;
                }
                catch (InvalidOperationException)
                {
                    return true;
                }
            }
        }

        public bool Active => this == CurrentApplication && NSApplication.SharedApplication.Active;

        // The application of the process, or null when there is none; its bundle identifier is its process name.
        public static NSRunningApplication GetRunningApplication(int pid)
        {
            if (pid == Environment.ProcessId)
                return CurrentApplication;
            try
            {
                var p = Process.GetProcessById(pid);
                return new NSRunningApplication(p, p.ProcessName);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        // The running processes of this program (same executable name), as applications of its bundle.
        internal static NSRunningApplication[] All()
        {
            var me = Process.GetCurrentProcess();
            var list = new List<NSRunningApplication> { CurrentApplication };
            foreach (var p in Process.GetProcesses())
            {
                if (p.Id == me.Id)
                    continue;
                string id;
                try
                {
                    id = SameProgram(me, p) ? CurrentApplication.BundleIdentifier : p.ProcessName;
                }
                catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
                {
                    continue;
                }
                list.Add(new NSRunningApplication(p, id));
            }
            return list.ToArray();
        }

        // A dotnet-hosted program shares its host's process name; it is the same program when its command
        // line names the same assembly.
        private static bool SameProgram(Process me, Process other)
        {
            if (other.ProcessName != me.ProcessName)
                return false;
            if (!OperatingSystem.IsLinux())
                return true;
            var mine = ReadCommandLine(me.Id);
            var theirs = ReadCommandLine(other.Id);
            var entry = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;
            return mine != null && theirs != null && entry != null && theirs.Any(a => System.IO.Path.GetFileNameWithoutExtension(a) == entry);
        }

        private static string[] ReadCommandLine(int pid)
        {
            try
            {
                return System.IO.File.ReadAllText($"/proc/{pid}/cmdline").Split('\0', StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public bool Activate(NSApplicationActivationOptions options)
        {
            if (this == CurrentApplication)
            {
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                return true;
            }
            return !Terminated;
        }

        public bool Terminate()
        {
            try
            {
                process.Kill();
                return true;
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }

        public bool ForceTerminate() => Terminate();
    }

    public class NSWorkspace : NSObject
    {
        private readonly List<NSUrl> opened = new List<NSUrl>();

        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public NSRunningApplication[] RunningApplications => NSRunningApplication.All();

        public NSNotificationCenter NotificationCenter { get; } = new NSNotificationCenter();

        // There is no browser or Finder here: the URL is noted as opened (see OpenedUrls).
        public bool OpenUrl(NSUrl url)
        {
            if (url == null)
                return false;
            lock (opened)
                opened.Add(url);
            return true;
        }

        public bool OpenFile(string fullPath)
        {
            if (!System.IO.File.Exists(fullPath) && !System.IO.Directory.Exists(fullPath))
                return false;
            return OpenUrl(NSUrl.FromFilename(fullPath));
        }

        public bool SelectFile(string fullPath, string rootFullPath) => OpenFile(fullPath);

        public void ActivateFileViewer(NSUrl[] fileUrls)
        {
            foreach (var u in fileUrls)
                OpenUrl(u);
        }

        public NSUrl[] OpenedUrls
        {
            get
            {
                lock (opened)
                    return opened.ToArray();
            }
        }
    }

    public class NSScreen : NSObject
    {
        private NSScreen(CGRect frame)
        {
            Frame = frame;
            VisibleFrame = new CGRect(frame.X, frame.Y, frame.Width, frame.Height - 25);
        }

        // One screen, of a common laptop size.
        public static NSScreen MainScreen { get; } = new NSScreen(new CGRect(0, 0, 1440, 900));

        public static NSScreen[] Screens => new[] { MainScreen };

        public CGRect Frame { get; }

        public CGRect VisibleFrame { get; }

        public nfloat BackingScaleFactor => 2;
    }

    public class NSStatusBar : NSObject
    {
        private readonly List<NSStatusItem> items = new List<NSStatusItem>();

        public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

        public nfloat Thickness => 22;

        public NSStatusItem CreateStatusItem(nfloat length)
        {
            var item = new NSStatusItem(this, length);
            lock (items)
                items.Add(item);
            return item;
        }

        public NSStatusItem CreateStatusItem(NSStatusItemLength length) => CreateStatusItem((nfloat)(int)length);

        public void RemoveStatusItem(NSStatusItem item)
        {
            lock (items)
                items.Remove(item);
        }

        public NSStatusItem[] Items
        {
            get
            {
                lock (items)
                    return items.ToArray();
            }
        }
    }

    public class NSStatusItem : NSObject
    {
        internal NSStatusItem(NSStatusBar bar, nfloat length)
        {
            StatusBar = bar;
            Length = length;
            Button = new NSStatusBarButton();
        }

        public NSStatusBar StatusBar { get; }
        public nfloat Length { get; set; }
        public NSStatusBarButton Button { get; }
        public NSMenu Menu { get; set; }
        public bool HighlightMode { get; set; }
        public bool Visible { get; set; } = true;

        public NSImage Image
        {
            get => Button.Image;
            set => Button.Image = value;
        }

        public string Title
        {
            get => Button.Title;
            set => Button.Title = value;
        }

        public string ToolTip
        {
            get => Button.ToolTip;
            set => Button.ToolTip = value;
        }

        // The user clicks the item: its menu opens (its delegate is asked to update it), else its button acts.
        public void Click()
        {
            if (Menu != null)
                Menu.Open();
            else
                Button.PerformClick(this);
        }
    }

    public class NSStatusBarButton : NSButton
    {
    }

    public class NSEvent : NSObject
    {
        private static readonly List<(NSEventMask Mask, Func<NSEvent, NSEvent> Handler)> localMonitors = new List<(NSEventMask, Func<NSEvent, NSEvent>)>();

        public NSEvent(NSEventType type, CGPoint locationInWindow = default, NSEventModifierMask modifierFlags = 0,
            string characters = null, ushort keyCode = 0, NSWindow window = null, nint clickCount = default)
        {
            Type = type;
            LocationInWindow = locationInWindow;
            ModifierFlags = modifierFlags;
            Characters = characters;
            CharactersIgnoringModifiers = characters;
            KeyCode = keyCode;
            Window = window;
            ClickCount = clickCount;
            Timestamp = Environment.TickCount64 / 1000.0;
        }

        public NSEventType Type { get; }
        public CGPoint LocationInWindow { get; }
        public NSEventModifierMask ModifierFlags { get; }
        public string Characters { get; }
        public string CharactersIgnoringModifiers { get; }
        public ushort KeyCode { get; }
        public NSWindow Window { get; }
        public nint ClickCount { get; }
        public double Timestamp { get; }
        public nfloat DeltaX { get; set; }
        public nfloat DeltaY { get; set; }

        public static NSEventModifierMask CurrentModifierFlags { get; set; }

        public static CGPoint CurrentMouseLocation { get; set; }

        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, Func<NSEvent, NSEvent> handler)
        {
            var token = new NSMonitorToken(mask, handler);
            lock (localMonitors)
                localMonitors.Add((mask, handler));
            return token;
        }

        public static void RemoveMonitor(NSObject eventMonitor)
        {
            if (eventMonitor is NSMonitorToken t)
            {
                lock (localMonitors)
                    localMonitors.Remove((t.Mask, t.Handler));
            }
        }

        // An event the user makes goes first through the local monitors (which may swallow it, returning null).
        internal static NSEvent Filter(NSEvent e)
        {
            (NSEventMask Mask, Func<NSEvent, NSEvent> Handler)[] monitors;
            lock (localMonitors)
                monitors = localMonitors.ToArray();
            foreach (var m in monitors)
            {
                if (e == null)
                    break;
                if (((ulong)m.Mask & (1UL << (int)e.Type)) != 0)
                    e = m.Handler(e);
            }
            return e;
        }

        private sealed class NSMonitorToken : NSObject
        {
            public NSMonitorToken(NSEventMask mask, Func<NSEvent, NSEvent> handler)
            {
                Mask = mask;
                Handler = handler;
            }

            public NSEventMask Mask { get; }
            public Func<NSEvent, NSEvent> Handler { get; }
        }
    }
}
