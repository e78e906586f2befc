using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using LiteHtmlSharp.Mac;

namespace Callbacks
{
    /// <summary>
    /// The HTML window of the licence, welcome, help and debug-report screens: a window whose content is a
    /// LiteHtml view showing a page of the application's resources (through <see cref="gx"/>). A click on a
    /// button of the page is offered to the submit handlers with the button's id as the action; closing the
    /// window tells the close handlers. A window that awaits a result can only be left through the page.
    /// </summary>
    public class Licensing2 : NSWindow
    {
        /// <summary>Which contact address a stored licence key is validated with again.</summary>
        public enum LicenseKind
        {
            Default,
            OwnContact,
            DefaultContact
        }

        /// <summary>A page action (a button id); true when the handler dealt with it.</summary>
        public delegate bool OnSubmitHandler(string action);

        public delegate void OnCloseHandler();

        private readonly List<OnSubmitHandler> submitHandlers = new List<OnSubmitHandler>();
        private readonly List<OnCloseHandler> closeHandlers = new List<OnCloseHandler>();

        public Licensing2(bool awaitResult, string page, string resourceRoot, Dictionary<string, object> model)
            : base(new CGRect(0, 0, 600, 450), awaitResult ? NSWindowStyle.Titled : NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false)
        {
            AwaitsResult = awaitResult;
            LiteHtmlView = new LiteHtmlNSView(new CGRect(0, 0, 600, 450), gx.bVe);
            LiteHtmlView.CustomTagViewHasSetup += OnCustomTagViewSetup;
            ContentView = LiteHtmlView;
            Page = new gx(this, LiteHtmlView, page, resourceRoot, model);
            WillClose += (sender, e) =>
            {
                foreach (var handler in closeHandlers.ToArray())
                    handler();
            };
        }

        public bool AwaitsResult { get; }

        public LiteHtmlNSView LiteHtmlView { get; }

        /// <summary>The page shown.</summary>
        public gx Page { get; }

        public void A(OnSubmitHandler handler) => submitHandlers.Add(handler);

        public void A(OnCloseHandler handler) => closeHandlers.Add(handler);

        /// <summary>Offers the action to the submit handlers; true when one dealt with it.</summary>
        public bool Submit(string action)
        {
            foreach (var handler in submitHandlers.ToArray())
            {
                if (handler(action))
                    return true;
            }
            return false;
        }

        private void OnCustomTagViewSetup(ICustomTagView view)
        {
            if (view is LiteHtmlNSButton button)
                button.Activated += (sender, e) => Submit(button.ID);
        }
    }
}
