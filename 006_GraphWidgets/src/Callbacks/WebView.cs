/*
 * Hosts HTML in a WebKit WebView inside a window and connects page script to C# callbacks.
 * BrowserWindow exposes itself to the page's script object and lets only the four selectors named
 * in hostMethods through. It dispatches invoke calls by string key to actions registered
 * beforehand with RegisterAction or RegisterResultAction. Navigation is filtered by URL scheme,
 * and the UI and editing delegates turn off the context menu, dragging and selection changes.
 * ClickableTextView is a read-only text view that runs its handlers when hit testing lands on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;
using AppShell;
using App.StringTables;

namespace Callbacks
{
    public class WebViewUiDelegate : WebUIDelegate
    {
        public override NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
        {
            // Returning null gives no context menu items, so right-clicking the page shows no
            // menu.
            return null;
        }

        public override NSEventModifierMask UIDragSourceActionMask(WebView webView, CGPoint point)
        {
            // A zero mask allows no drag source actions, and the destination mask below likewise
            // accepts no drops.
            return 0;
        }

        public override NSEventModifierMask UIGetDragDestinationActionMask(WebView webView, NSDraggingInfo draggingInfo)
        {
            return 0;
        }
    }

    public class WebEditingDelegate : NSObject
    {
        [Export("webView:shouldChangeSelectedDOMRange:toDOMRange:affinity:stillSelecting:")]
        public bool ShouldChangeSelectedDomRange(WebView sender, DomRange currentRange, DomRange proposedRange, NSSelectionAffinity selectionAffinity, bool flag)
        {
            // Refusing every proposed range keeps the page's selection from changing, so the user
            // cannot select text in the page.
            return false;
        }
    }

    public class BrowserWindow : NSWindow
    {
        /// <summary>
        /// Names of the only selectors that page script may call; IsSelectorExcluded checks against
        /// this list.
        /// </summary>
        private static readonly string[] hostMethods = { StringCache.BT(), StringCache.Bt(), StringCache.BU(), StringCache.Bu() };
        private WebView webView;
        #region js callback bridge
        /// <summary>
        /// Static, so each new BrowserWindow replaces it with the delegate it creates for its own
        /// WebView.
        /// </summary>
        public static WebEditingDelegate EditingDelegate;
        /// <summary>
        /// Placeholder key to value pairs that LoadHtml substitutes into the HTML; filled by
        /// SetReplacement.
        /// </summary>
        private Dictionary<string, string> replacementStrings = new Dictionary<string, string>();
        /// <summary>
        /// Callbacks keyed by the string that page script passes to the invoke selectors;
        /// jsFuncsWithResult does the same for calls that return a value.
        /// </summary>
        private Dictionary<string, Action<IEnumerable<NSObject>>> jsFuncs = new Dictionary<string, Action<IEnumerable<NSObject>>>();
        private Dictionary<string, Func<IEnumerable<NSObject>, NSObject>> jsFuncsWithResult = new Dictionary<string, Func<IEnumerable<NSObject>, NSObject>>();
        #endregion

        public BrowserWindow(CGRect aRect, string title = "", NSWindowStyle aStyle = NSWindowStyle.Titled | NSWindowStyle.Closable) : base(aRect, aStyle, NSBackingStore.Buffered, false)
        {
            Title = title;
            // The web view is 50 points wider than the requested content width and matches its
            // height.
            webView = new WebView(new CGRect(0, 0, aRect.Size.Width + 50, aRect.Size.Height), string.Empty, string.Empty);
            webView.DecidePolicyForNavigation += HandleDecidePolicyForNavigation;
            // Publishes this window on the page's script object under the key from StringCache.Bm,
            // so script reaches the exported invoke methods through it.
            webView.WindowScriptObject.SetValueForKey(this, new NSString(StringCache.Bm()));
            webView.EditingDelegate = EditingDelegate = new WebEditingDelegate();
            webView.UIDelegate = new WebViewUiDelegate();
            ContentView.AddSubview(webView);
        }

        private void HandleDecidePolicyForNavigation(object sender, WebNavigationPolicyEventArgs e)
        {
            // Only the StringCache.BN scheme loads in place. The next three schemes are refused
            // here and handed to NSWorkspace to open, the StringCache.BP scheme acts as a command,
            // and any other scheme is dropped.
            if (e.OriginalUrl.Scheme == StringCache.BN())
            {
                WebView.DecideUse(e.DecisionToken);
            }
            else if (e.OriginalUrl.Scheme == StringCache.Bn() || e.OriginalUrl.Scheme == StringCache.BO() ||
                     e.OriginalUrl.Scheme == StringCache.Bo())
            {
                WebView.DecideIgnore(e.DecisionToken);
                NSWorkspace.SharedWorkspace.OpenUrl(e.OriginalUrl);
            }
            else if (e.OriginalUrl.Scheme == StringCache.BP())
            {
                // Host Bp closes the window and host BQ runs CopyAboutContents; in both cases the
                // navigation itself is ignored.
                if (e.OriginalUrl.Host == StringCache.Bp())
                {
                    Close();
                }
                else if (e.OriginalUrl.Host == StringCache.BQ())
                {
                    CopyAboutContents();
                }
                WebView.DecideIgnore(e.DecisionToken);
            }
            else
            {
                WebView.DecideIgnore(e.DecisionToken);
            }
        }

        private void CopyAboutContents()
        {
            var aboutContent = string.Empty;
            aboutContent = StringCache.Bq() + VersionInfo.J();
            aboutContent += string.Join(Environment.NewLine, AppDelegate.b().GetDebugInfo(true, true));
            // Trim strips '=' and '\n' only from the two ends, so "==text\n" becomes "text" while
            // those characters inside the text stay.
            aboutContent = aboutContent.Trim(new char[] { '=', '\n' });
            AlertPresenter.A(StringCache.BR(), aboutContent, NSAlertStyle.Informational);
        }

        public void LoadUrl(string url)
        {
            webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(url)));
        }

        public void LoadHtml(string html)
        {
            // Each key is wrapped in the StringCache.Br and StringCache.BS delimiters, and every
            // occurrence of that wrapped form is replaced with the stored value.
            foreach (var r in replacementStrings)
            {
                html = html.Replace(StringCache.Br() + r.Key + StringCache.BS(), r.Value);
            }
            webView.MainFrame.LoadHtmlString(html, null);
        }

        public override bool CanBecomeKeyWindow { get { return true; } }

        /// <summary>
        /// Claims every key equivalent as handled without calling the base, so no shortcut reaches
        /// the window's views.
        /// </summary>
        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            return true;
        }

        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcluded(ObjCRuntime.Selector selector)
        {
            // WebKit asks this for each selector. Returning false only for names in hostMethods
            // hides every other method from page script.
            return !hostMethods.Contains(selector.Name);
        }

        [Export("invoke:")]
        public void InvokeAction(Foundation.NSString invocationKey)
        {
            // An unregistered key throws KeyNotFoundException from the dictionary lookup; the
            // NSString key converts implicitly to string.
            jsFuncs[invocationKey](new List<NSObject>());
        }

        [Export("invoke:withArgs:")]
        public void InvokeActionWithArgs(Foundation.NSString invocationKey, WebKit.WebScriptObject args)
        {
            var argList = BrigdeArgsToList(args);
            jsFuncs[invocationKey](argList);
        }

        [Export("invokeForResult:")]
        public Foundation.NSObject InvokeForResult(Foundation.NSString invocationKey)
        {
            return jsFuncsWithResult[invocationKey](new List<NSObject>());
        }

        [Export("invokeForResult:withArgs:")]
        public Foundation.NSObject InvokeForResultWithArgs(Foundation.NSString invocationKey, WebKit.WebScriptObject args)
        {
            var argList = BrigdeArgsToList(args);
            return jsFuncsWithResult[invocationKey](argList);
        }

        private IEnumerable<NSObject> BrigdeArgsToList(WebScriptObject args)
        {
            var argList = new List<NSObject>();
            int i = 0;
            while (true)
            {
                // Reads the script array from index 0 upward and stops at the first value whose
                // Description equals StringCache.Bs. That value acts as the end marker and is not
                // included, and everything before it is kept in order.
                var value = args.WebScriptValueAtIndex(i++);
                if(value.Description == StringCache.Bs())
                {
                    break;
                }
                else
                {
                    argList.Add(value);
                }
            }
            return argList;
        }

        public void RegisterAction(string key, Action func)
        {
            // Wraps the parameterless action to fit jsFuncs, ignoring any arguments that script
            // passes; Add throws ArgumentException if the key is already registered.
            jsFuncs.Add(key, (arg) => func());
        }

        public void RegisterAction(string key, Action<IEnumerable<NSObject>> func)
        {
            jsFuncs.Add(key, func);
        }

        public void RegisterResultAction(string key, Func<IEnumerable<NSObject>, Foundation.NSObject> func)
        {
            jsFuncsWithResult.Add(key, func);
        }

        public void SetReplacement(string key, string value)
        {
            // Null is stored as an empty string, so LoadHtml removes the placeholder; setting a
            // key again overwrites its value.
            replacementStrings[key] = value ?? string.Empty;
        }
    }

    public class ClickableTextView : NSTextView
    {
        /// <summary>
        /// Multicast delegate built up by AddClickHandler and RemoveClickHandler; it is null while
        /// no handler is attached.
        /// </summary>
        private Action OnClick;

        public void AddClickHandler(Action onClick)
        {
            OnClick += onClick;
        }

        public void RemoveClickHandler(Action onClick)
        {
            OnClick -= onClick;
        }

        public ClickableTextView(string defval = "") : base()
        {
            TextColor = NSColor.Blue;
            BackgroundColor = NSColor.Clear;
            // Neither editable nor selectable, so clicks do not place a caret or start a
            // selection.
            Editable = false;
            Selectable = false;
            Value = defval;
        }

        public void SetUnderlinedText(string text)
        {
            var attributedString = new NSMutableAttributedString(text);
            // Underline style 1 is a single underline, applied across the whole string; setting
            // the text storage replaces any existing text.
            attributedString.AddAttribute(NSStringAttributeKey.UnderlineStyle, Foundation.NSNumber.FromInt32(1), new NSRange(0, attributedString.Length));
            TextStorage.SetString(attributedString);
        }

        public override NSView HitTest(CGPoint aPoint)
        {
            var hit = base.HitTest(aPoint);
            // Handlers run during hit testing, before any mouse-up, each time AppKit hit-tests a
            // point that resolves to this view itself; points on subviews do not fire them.
            if (hit == this && OnClick != null)
            {
                OnClick();
            }
            return hit;
        }
    }
}
