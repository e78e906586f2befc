namespace App.Common
{
    /// <summary>
    /// The text of a named script, as read from disk (or from the application's resources), for
    /// a script host to load.
    /// </summary>
    public class ScriptSource
    {
        public ScriptSource(string name, string text, bool isResource)
        {
            Name = name;
            Text = text ?? string.Empty;
            IsResource = isResource;
        }

        public string Name { get; }

        public string Text { get; }

        /// <summary>True when the text comes from the application's resources rather than a file.</summary>
        public bool IsResource { get; }

        /// <summary>Loads the script into the host (its errors are reported against the script's name).</summary>
        public HtmlDocument LoadInto(HtmlDocument document)
        {
            document.SetSourceName(Name);
            return document.AppendScript(Text);
        }
    }
}
