namespace Sessions
{
    using System;
    using AngleSharp.Html.Dom;
    using AngleSharp.Html.Parser;
    using App.Common;

    /// <summary>
    /// An HTML page a window shows (the About window's licence list): the parsed document, the script engine its
    /// handlers run in under an <see cref="ElementPolicy"/>, and a notice to the view when the page changed.
    /// </summary>
    public class HtmlDocument
    {
        private readonly IHtmlDocument dom;
        private App.Common.HtmlDocument scripts;

        public HtmlDocument(string markup)
        {
            dom = new HtmlParser().ParseDocument(markup ?? string.Empty);
        }

        /// <summary>Raised when the page's content changed and the view should draw it again.</summary>
        public event Action Changed;

        /// <summary>The parsed page.</summary>
        public IHtmlDocument Dom => dom;

        /// <summary>Applies the policy: the page's scripts run in a new engine built with its settings.</summary>
        public void A(ElementPolicy policy)
        {
            scripts = policy.CreateEngine();
        }

        /// <summary>The script engine of the page (one with default settings if no policy was applied).</summary>
        public App.Common.HtmlDocument A()
        {
            if (scripts == null)
            {
                scripts = new App.Common.HtmlDocument();
            }
            return scripts;
        }

        /// <summary>Tells the view the page changed (after its elements were edited).</summary>
        public void D() => Changed?.Invoke();

        /// <summary>Puts the markup into the page's body and tells the view.</summary>
        public void A(string bodyMarkup)
        {
            dom.Body.InnerHtml = bodyMarkup ?? string.Empty;
            D();
        }
    }
}
