/*
 * Reads license entries from embedded resources, turns each into a license record and sorts them
 * by product name. The result is cached lazily and shared by every instance. ShowLicenses gets a
 * document from a caller-supplied factory using cached page markup. It then runs a template over
 * the licenses and registers a toggle handler on the document. Only after that does it hand the
 * template output to the document.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AngleSharp.Html.Dom;
using App.Strings;
using DataCollection;
using Seldevel.ViewModel;

namespace App.Common
{
    /// <summary>
    /// Shows the open source licenses in an HTML page built from embedded resources.
    /// </summary>
    public class AboutPage
    {
        public const int DialogWidth = 580;
        public const int DialogHeight = 650;

        public static readonly Events.ColorValue DefaultColor = Events.ColorValue.A(StringTable.GetString88(), 1f);
        /// <summary>
        /// The default Lazy mode runs GetLicenses once even under concurrent access; if it throws,
        /// the same exception is rethrown on every later access.
        /// </summary>
        private static Lazy<OpenSourceProductLicense[]> licenseCache = new Lazy<OpenSourceProductLicense[]>(GetLicenses);
        private static Lazy<string> pageMarkup = new Lazy<string>(() => ScreenResources.Resources.GetString(StringTable.gl(), true));
        /// <summary>
        /// Every instance refers to the same cached array, so constructing an AboutPage triggers
        /// parsing and can throw on a malformed entry.
        /// </summary>
        public OpenSourceProductLicense[] Licenses = licenseCache.Value;

        /// <summary>
        /// This is the same markup string that ShowLicenses feeds to the factory.
        /// </summary>
        public static string LicenseSummary => pageMarkup.Value;

        public delegate Sessions.HtmlDocument DocumentFactory(string markupHtml);

        public void ShowLicenses(DocumentFactory factory)
        {
	        Sessions.HtmlDocument document = factory(pageMarkup.Value);
            string text = StringTable.GetString82();
            // The same key serves as the resource name here and as the first template argument
            // below, beside the resource text it names.
            string text2 = ScreenResources.Resources.GetString(text, true);

            // The template sees the whole sorted license array under this single key.
            var dictionaryData = new Dictionary<string, object>()
            {
                {StringTable.GetString83(), this.Licenses}
            };

            TemplateEngine xslCompiledTransform = new TemplateEngine(false);
            string text3 = xslCompiledTransform.A(text, text2, dictionaryData, new EmptyResourceLoader());
            document.A(new ElementPolicy(null, new Type[]
            {
                typeof(string),
                typeof(Sessions.HtmlDocument),
                typeof(Seldevel.Utils.TimeSpanParser),
	            typeof(AngleSharp.Configuration)
            }, false));
            // Each call toggles a class on the first element. Removing the class fills the second
            // element with the body of the license whose ID equals the tag. Adding it replaces
            // that text with a fixed string. First throws InvalidOperationException when no
            // license has that ID.
            document.A().A(StringTable.GetString84(), new Action<string, IHtmlElement, IHtmlElement>((string tags, IHtmlElement e1, IHtmlElement e2) =>
            {
                var selectID = tags;
                var licenseContentElement = e1;
                var demoElement = e2;
                if (licenseContentElement.ClassList.Contains(StringTable.gL()))
                {
                    licenseContentElement.ClassList.Remove(StringTable.gL());
                    demoElement.TextContent = Licenses.First(t1 => t1.ID == selectID).LicenseContent;
                }
                else
                {
                    licenseContentElement.ClassList.Add(StringTable.gL());
                    demoElement.TextContent = StringTable.GetString10();
                }
	            document.D();
            }));
	        // The policy and the handler are attached before the template result is passed in.
	        document.A(text3);
        }

        private class EmptyResourceLoader : ResourceLoader
        {
	        /// <summary>
	        /// Returns null for every name, so the template gets no extra resources.
	        /// </summary>
	        public override byte[] A(string f) => null;
        }

        /// <summary>
        /// Each entry is split on '\n' into at most four non-empty parts, and the fourth keeps the
        /// rest of the text. For example "P\nT\nK\nA\nB" gives P, T, K and "A\nB". An entry with
        /// fewer than four non-empty lines throws IndexOutOfRangeException.
        /// </summary>
        private static OpenSourceProductLicense[] GetLicenses()
        {
            IEnumerable<string> resourceEntries = ScreenResources.Resources.GetResourceEntries(StringTable.GetString85());
            List<OpenSourceProductLicense> list = new List<OpenSourceProductLicense>();
            int num = 0;
            foreach (string key in resourceEntries)
            {
                string @string = ScreenResources.Resources.GetString(key, true);
                string[] array = @string.Split(new char[]
                {
                    '\n'
                }, 4, StringSplitOptions.RemoveEmptyEntries);
                OpenSourceProductLicense openSourceProductLicense = new OpenSourceProductLicense
                {
                    ID = (++num).ToString(),
                    ProductName = array[0],
                    LicenseType = array[1],
                    LicenseLink = array[2],
                    LicenseContent = array[3]
                };
                // The link must parse as an absolute URI whose scheme starts with the table
                // string, ignoring case; otherwise the whole load fails with the link in the
                // message.
                if (!(Uri.TryCreate(openSourceProductLicense.LicenseLink, UriKind.Absolute, out Uri uri) && uri.Scheme.StartsWith(StringTable.GetString86(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw new Exception(StringTable.GetString87() + openSourceProductLicense.LicenseLink);
                }
                list.Add(openSourceProductLicense);
            }
            // OrderBy is stable and uses the default culture-sensitive string comparer.
            return (from ol in list
                    orderby ol.ProductName
                    select ol).ToArray();
        }
    }

    public static class ColorExtensions
    {
	    public static NGraphics.Color ToColor(this Events.ColorValue f) => new NGraphics.Color(f.f(), f.G(), f.g(), f.H());
    }
}
