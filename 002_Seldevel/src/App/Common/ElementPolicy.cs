namespace App.Common
{
    using System;
    using System.Collections.Generic;
    using Jint;

    /// <summary>
    /// What the scripts of an HTML page may use: the engine options, the .NET types they may reach and strict
    /// mode. A page applies it by building its script engine (<see cref="HtmlDocument"/>) with these settings.
    /// </summary>
    public class ElementPolicy
    {
        public ElementPolicy(Action<Options> configure, IEnumerable<Type> allowedTypes, bool strictMode)
        {
            Configure = configure;
            AllowedTypes = allowedTypes;
            StrictMode = strictMode;
        }

        public Action<Options> Configure { get; }

        public IEnumerable<Type> AllowedTypes { get; }

        public bool StrictMode { get; }

        /// <summary>A script engine that runs under this policy.</summary>
        public HtmlDocument CreateEngine() => new HtmlDocument(Configure, AllowedTypes, StrictMode);
    }
}
