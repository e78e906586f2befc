/*
 * Exception raised for script failures. The engine's site fills Description, Line, Column,
 * ErrorCode and SourceText after construction through internal setters, so instances built
 * elsewhere keep null or 0 there.
 */
using System;
using System.Runtime.Serialization;
using App.Strings;

namespace App.Common
{
    [Serializable]
    public class ScriptException2 : Exception
    {
        public ScriptException2() : base(StringTable.GetString52())
        {
        }

        public ScriptException2(string message) : base(message)
        {
        }

        public ScriptException2(Exception innerException) : base(null, innerException)
        {
        }

        public ScriptException2(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ScriptException2(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string Description { get; internal set; }

        /// <summary>
        /// Line and Column are one-based as the site sets them; ErrorCode holds the scode from the
        /// engine's exception info.
        /// </summary>
        public int Line { get; internal set; }

        public int Column { get; internal set; }

        public int ErrorCode { get; internal set; }

        public string SourceText { get; internal set; }
    }
}
