// Stand-in for LiteHtmlSharp and LiteHtmlSharp.Mac (an HTML renderer into an AppKit view; not served):
// the called members only. A document keeps its HTML; "rendering" lays the text out as lines of a fixed
// character width and height; the form elements of the page (<button>, <input>) become AppKit controls
// (LiteHtmlNSButton, LiteHtmlNSInput) that the view holds as its view elements, each announced by
// CustomTagViewHasSetup. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;

namespace LiteHtmlSharp
{
    public struct LiteHtmlSize
    {
        public LiteHtmlSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Document
    {
        private const int CharWidth = 7;
        private const int LineHeight = 16;
        private int renderedWidth;
        private int renderedHeight;

        public string Html { get; private set; } = string.Empty;

        // The text of the page without its tags and scripts.
        public string Text { get; private set; } = string.Empty;

        public bool HasLoadedHtml => Html.Length > 0;

        internal void Load(string html)
        {
            Html = html ?? string.Empty;
            var noScripts = Regex.Replace(Html, @"<(script|style)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var breaks = Regex.Replace(noScripts, @"<(br|/p|/div|/h[1-6]|/li|/tr)[^>]*>", "\n", RegexOptions.IgnoreCase);
            Text = WebUtility.HtmlDecode(Regex.Replace(breaks, "<[^>]*>", string.Empty)).Trim();
            renderedWidth = 0;
            renderedHeight = 0;
        }

        // Lays the text out at the width: wrapped lines of a fixed character width and line height.
        public void Render(int maxWidth)
        {
            var perLine = Math.Max(1, maxWidth / CharWidth);
            var lines = 0;
            var widest = 0;
            foreach (var line in Text.Split('\n'))
            {
                var length = line.Trim().Length;
                lines += Math.Max(1, (length + perLine - 1) / perLine);
                widest = Math.Max(widest, Math.Min(length, perLine) * CharWidth);
            }
            renderedWidth = Text.Length == 0 ? 0 : widest;
            renderedHeight = Text.Length == 0 ? 0 : lines * LineHeight;
        }

        public int Width() => renderedWidth;

        public int Height() => renderedHeight;
    }

    public class Container
    {
        public Document Document { get; } = new Document();

        public LiteHtmlSize Size { get; set; }

        public LiteHtmlSize ScrollOffset { get; set; }

        public string MasterCss { get; set; }

        public event Action<string> AnchorClicked;

        public virtual void LoadHtml(string html)
        {
            Document.Load(html);
            Document.Render((int)Math.Max(1, Size.Width));
        }

        public void Render() => Document.Render((int)Math.Max(1, Size.Width));

        // A click on a link of the page.
        public void ClickAnchor(string url) => AnchorClicked?.Invoke(url);
    }
}

namespace LiteHtmlSharp.Mac
{
    public interface ICustomTagView
    {
        string ID { get; }
        string TagName { get; }
    }

    public class LiteHtmlNSButton : NSButton, ICustomTagView
    {
        public LiteHtmlNSButton(string id, string value)
        {
            ID = id;
            Value = value;
            Title = value;
            BezelStyle = NSBezelStyle.Rounded;
        }

        public string ID { get; set; }

        // The button's text as the page gives it (its title may be changed from it).
        public string Value { get; }
        public string TagName => "button";
    }

    public class LiteHtmlNSInput : NSTextField, ICustomTagView
    {
        public LiteHtmlNSInput(string id, string value)
        {
            ID = id;
            StringValue = value ?? string.Empty;
        }

        public string ID { get; set; }
        public string TagName => "input";
    }

    public class LiteHtmlContainer : Container
    {
        internal LiteHtmlNSView View { get; set; }

        public override void LoadHtml(string html)
        {
            base.LoadHtml(html);
            View?.CreateElements(html);
        }
    }

    public class LiteHtmlNSView : NSView
    {
        private readonly List<NSView> elements = new List<NSView>();

        public LiteHtmlNSView(CGRect rect, string masterCss) : base(rect)
        {
            LiteHtmlContainer = new LiteHtmlContainer { View = this, MasterCss = masterCss, Size = new LiteHtmlSize(rect.Width, rect.Height) };
        }

        public LiteHtmlContainer LiteHtmlContainer { get; }

        public IEnumerable<NSView> ViewElements => elements;

        public CGRect Viewport { get; private set; }

        public event Action<ICustomTagView> CustomTagViewHasSetup;

        public override bool IsFlipped => true;

        public void LoadHtml(string html) => LiteHtmlContainer.LoadHtml(html);

        public void SetViewport(CGRect viewport)
        {
            Viewport = viewport;
            LiteHtmlContainer.Size = new LiteHtmlSize(viewport.Width, viewport.Height);
        }

        // Each <button> and <input> of the page becomes a control, announced once set up.
        internal void CreateElements(string html)
        {
            foreach (var e in elements)
                e.RemoveFromSuperview();
            elements.Clear();
            var y = 0;
            foreach (Match m in Regex.Matches(html ?? string.Empty, @"<(button|input)\b([^>]*)>(?:(.*?)</button>)?", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                var tag = m.Groups[1].Value.ToLowerInvariant();
                var attrs = m.Groups[2].Value;
                var id = Attribute(attrs, "id");
                NSView view = tag == "button"
                    ? new LiteHtmlNSButton(id, WebUtility.HtmlDecode(Regex.Replace(m.Groups[3].Value, "<[^>]*>", string.Empty)).Trim())
                    : new LiteHtmlNSInput(id, WebUtility.HtmlDecode(Attribute(attrs, "value") ?? string.Empty));
                view.Frame = new CGRect(0, y, 120, 24);
                y += 30;
                elements.Add(view);
                AddSubview(view);
                CustomTagViewHasSetup?.Invoke((ICustomTagView)view);
            }
        }

        private static string Attribute(string attrs, string name)
        {
            var m = Regex.Match(attrs, name + @"\s*=\s*(""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            if (!m.Success)
                return null;
            return m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
        }
    }
}
