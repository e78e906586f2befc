/*
 * Object that HtmlDocument exposes to scripts; both methods forward directly to TimeSpanParser for
 * converting between TimeSpan values and text.
 */
using System;
using Seldevel.Utils;
using System.Reflection;

namespace ScriptEngine
{
    [Obfuscation(ApplyToMembers = true)]
    public class JavascriptHelper
    {
        public String TimeSpanToDisplay(TimeSpan timeSpan)
        {
            return TimeSpanParser.TimeSpanToDisplay(timeSpan);
        }
        public TimeSpan TimeSpanFromString(string timeString)
        {
            return TimeSpanParser.TimeSpanFromString(timeString);
        }
    }
}
