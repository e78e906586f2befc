using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using GraphWidgets;
using HandlebarsDotNet;
using LiteHtmlSharp.Mac;

namespace Callbacks
{
    /// <summary>
    /// Puts a page of the application's resources into a LiteHtml view: the page (a template under the
    /// resource root) is filled from the model and loaded; a link clicked in the page opens in the browser.
    /// </summary>
    public class gx
    {
        /// <summary>
        /// The master style sheet the views are created with. Its text is lost with the string tables; the
        /// view stand-in draws nothing, so an empty sheet serves.
        /// </summary>
        public static readonly string bVe = string.Empty;

        private readonly NSWindow owner;
        private readonly LiteHtmlNSView view;
        private readonly string page;
        private readonly string resourceRoot;
        private readonly Dictionary<string, object> model;

        public gx(NSWindow owner, LiteHtmlNSView view, string page, string resourceRoot, Dictionary<string, object> model)
        {
            this.owner = owner;
            this.view = view;
            this.page = page;
            this.resourceRoot = resourceRoot;
            this.model = model ?? new Dictionary<string, object>();
            view.LiteHtmlContainer.AnchorClicked += OnAnchorClicked;
            Reload();
        }

        /// <summary>The page's resource path.</summary>
        public string PagePath => string.IsNullOrEmpty(resourceRoot) ? page ?? string.Empty : Path.Combine(resourceRoot, page ?? string.Empty);

        /// <summary>The HTML last loaded.</summary>
        public string Html { get; private set; } = string.Empty;

        /// <summary>The values the page is filled from.</summary>
        public Dictionary<string, object> Model => model;

        /// <summary>Fills the page from the model again and loads it.</summary>
        public void Reload()
        {
            var template = string.IsNullOrEmpty(page) ? null : ResourceLoader.Instance.GetStringOrDefault(PagePath, false);
            Html = template == null ? string.Empty : Handlebars.Compile(template)(model);
            view.LoadHtml(Html);
            if (owner != null)
                view.SetViewport(owner.ContentView?.Bounds ?? view.Bounds);
        }

        private Action<string> commandClick;

        /// <summary>
        /// Sets the handler of the page's command links: a clicked link that is no web or mail address is
        /// handed to it as a command instead of being opened in the browser.
        /// </summary>
        public void A(Action<string> handler) => commandClick = handler;

        private void OnAnchorClicked(string url)
        {
            if (commandClick != null && !IsWebAddress(url))
            {
                commandClick(url);
                return;
            }
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(uri.AbsoluteUri));
        }

        private static bool IsWebAddress(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto);
    }
}
