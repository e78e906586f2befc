namespace App.Common
{
    using System.Collections.Generic;
    using System.Text;
    using HandlebarsDotNet;

    /// <summary>
    /// Renders a Handlebars template (the project's template language, as in the alert actions) with a set of named
    /// values; partial templates the template includes are read through a <see cref="ResourceLoader"/>.
    /// </summary>
    public class TemplateEngine
    {
        private readonly bool noEscape;

        /// <param name="noEscape">true to insert values as they are; false to HTML-encode them.</param>
        public TemplateEngine(bool noEscape)
        {
            this.noEscape = noEscape;
        }

        /// <summary>Renders the template (registered under its name, so it can include itself) with the data.</summary>
        public string A(string name, string template, Dictionary<string, object> data, ResourceLoader loader)
        {
            var configuration = new HandlebarsConfiguration { NoEscape = noEscape };
            if (loader != null)
            {
                configuration.PartialTemplateResolver = new LoaderPartialResolver(loader);
            }
            IHandlebars handlebars = Handlebars.Create(configuration);
            if (!string.IsNullOrEmpty(name))
            {
                handlebars.RegisterTemplate(name, template ?? string.Empty);
            }
            return handlebars.Compile(template ?? string.Empty)(data);
        }

        /// <summary>Registers a partial the template asks for from the loader's resource of that name.</summary>
        private class LoaderPartialResolver : IPartialTemplateResolver
        {
            private readonly ResourceLoader loader;

            public LoaderPartialResolver(ResourceLoader loader)
            {
                this.loader = loader;
            }

            public bool TryRegisterPartial(IHandlebars env, string partialName, string templatePath)
            {
                byte[] content = loader.A(partialName);
                if (content == null)
                {
                    return false;
                }
                env.RegisterTemplate(partialName, Encoding.UTF8.GetString(content));
                return true;
            }
        }
    }
}
