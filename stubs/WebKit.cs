// Stand-in for macOS WebKit (the host, not available here): the legacy WebView and the called members only.
// There is no browser engine: a frame keeps the request or HTML it was given (a file: URL's content is read);
// every navigation is put to DecidePolicyForNavigation first, and loads only when the handler decides Use.
// Nothing runs scripts; the window script object keeps the objects set on it.
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
    public class WebScriptObject : NSObject
    {
        private readonly List<NSObject> values = new List<NSObject>();

        public WebScriptObject()
        {
        }

        public WebScriptObject(IEnumerable<NSObject> arrayValues)
        {
            values.AddRange(arrayValues);
        }

        // The value at the index of a script array; past its end, the script's undefined value.
        public NSObject WebScriptValueAtIndex(int index) => index >= 0 && index < values.Count ? values[index] : WebUndefined.Undefined;

        public void SetWebScriptValueAtIndex(int index, NSObject value)
        {
            while (values.Count <= index)
                values.Add(WebUndefined.Undefined);
            values[index] = value;
        }

        public override string Description => "[object Array]";
    }

    public class WebUndefined : NSObject
    {
        public static WebUndefined Undefined { get; } = new WebUndefined();

        public override string Description => "undefined";
    }

    public class DomRange : NSObject
    {
        public string Text { get; set; }
    }

    public class WebNavigationPolicyEventArgs : EventArgs
    {
        public WebNavigationPolicyEventArgs(NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
        {
            ActionInformation = actionInformation;
            Request = request;
            Frame = frame;
            DecisionToken = decisionToken;
        }

        public NSDictionary ActionInformation { get; }
        public NSUrlRequest Request { get; }
        public WebFrame Frame { get; }
        public NSObject DecisionToken { get; }
        public NSUrl OriginalUrl => Request?.Url;
    }

    public class WebFrame : NSObject
    {
        internal WebFrame(WebView view)
        {
            WebView = view;
        }

        public WebView WebView { get; }

        public NSUrlRequest Request { get; private set; }

        public string Html { get; private set; }

        public NSUrl BaseUrl { get; private set; }

        // Asks the view's policy handler, then loads (a file URL's content becomes the frame's HTML).
        public void LoadRequest(NSUrlRequest request)
        {
            if (!WebView.DecidePolicy(request, this))
                return;
            Request = request;
            var url = request.Url;
            if (url != null && url.IsFileUrl && File.Exists(url.Path))
                Html = File.ReadAllText(url.Path);
            WebView.FinishedLoading(this);
        }

        public void LoadHtmlString(string htmlString, NSUrl baseUrl)
        {
            Html = htmlString;
            BaseUrl = baseUrl;
            Request = null;
            WebView.FinishedLoading(this);
        }

        public void Reload() => WebView.FinishedLoading(this);

        public void StopLoading() { }
    }

    public class WebUIDelegate : NSObject
    {
        public virtual NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems) => defaultMenuItems;
        public virtual NSEventModifierMask UIDragSourceActionMask(WebView webView, CGPoint point) => 0;
        public virtual NSEventModifierMask UIGetDragDestinationActionMask(WebView webView, NSDraggingInfo draggingInfo) => 0;
        public virtual void UIRunJavaScriptAlertPanel(WebView sender, string message) { }
        public virtual void UIClose(WebView sender) { }
    }

    public class WebView : NSView
    {
        private sealed class PolicyToken : NSObject
        {
            public bool? Use;
        }

        public WebView(CGRect frame, string frameName, string groupName) : base(frame)
        {
            MainFrame = new WebFrame(this);
            FrameName = frameName;
            GroupName = groupName;
        }

        public WebView() : this(CGRect.Empty, null, null)
        {
        }

        public string FrameName { get; }
        public string GroupName { get; }
        public WebFrame MainFrame { get; }
        public WebScriptObject WindowScriptObject { get; } = new WebScriptObject();
        public NSObject EditingDelegate { get; set; }
        public WebUIDelegate UIDelegate { get; set; }
        public NSObject FrameLoadDelegate { get; set; }
        public NSObject PolicyDelegate { get; set; }
        public bool DrawsBackground { get; set; } = true;
        public string MainFrameUrl => MainFrame.Request?.Url?.ToString();
        public string CustomUserAgent { get; set; }

        public event EventHandler<WebNavigationPolicyEventArgs> DecidePolicyForNavigation;

        public event EventHandler FinishedLoad;

        public static void DecideUse(NSObject decisionToken)
        {
            if (decisionToken is PolicyToken t)
                t.Use = true;
        }

        public static void DecideIgnore(NSObject decisionToken)
        {
            if (decisionToken is PolicyToken t)
                t.Use = false;
        }

        public static void DecideDownload(NSObject decisionToken) => DecideIgnore(decisionToken);

        // With no handler a navigation goes ahead, as WebKit's default policy lets it.
        internal bool DecidePolicy(NSUrlRequest request, WebFrame frame)
        {
            var handler = DecidePolicyForNavigation;
            if (handler == null)
                return true;
            var token = new PolicyToken();
            handler(this, new WebNavigationPolicyEventArgs(new NSDictionary(), request, frame, token));
            return token.Use == true;
        }

        internal void FinishedLoading(WebFrame frame) => FinishedLoad?.Invoke(this, EventArgs.Empty);

        // The user follows a link of the page.
        public void Navigate(NSUrl url) => MainFrame.LoadRequest(new NSUrlRequest(url));

        public string StringByEvaluatingJavaScriptFromString(string script) => string.Empty;
    }
}
