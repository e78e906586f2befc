/*
 * Exception raised when starting requires an import first.
 */
namespace Seldevel.Controller
{
    using System.Reflection;
    using global::Utils;
    using System;
    using App.Strings;

    [Obfuscation( ApplyToMembers=true)]
    public class RequiresImportToStartException : Exception
    {
        /// <summary>
        /// The message comes from Culture.StringTable.GS().
        /// </summary>
        public RequiresImportToStartException() : base(Culture.StringTable.GS()) { }
        public RequiresImportToStartException(string msg, Exception inner) : base(msg, inner) { }
    }
}
