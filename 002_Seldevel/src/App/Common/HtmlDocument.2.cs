namespace App.Common
{
    /// <summary>
    /// The obfuscated names the alert package loader calls the script host by.
    /// </summary>
    public partial class HtmlDocument
    {
        /// <summary>Sets a variable of the scripts (<see cref="SetValue"/>).</summary>
        public HtmlDocument A(string name, object value) => SetValue(name, value);

        /// <summary>Names the source the scripts' errors are reported against.</summary>
        public HtmlDocument A(string sourceName)
        {
            SetSourceName(sourceName);
            return this;
        }

        /// <summary>Loads and runs the script (<see cref="LoadScript"/>).</summary>
        public HtmlDocument a(string script) => LoadScript(script);
    }
}
