using System;

namespace TraceWindows
{
    /// <summary>A tool run with administrator rights ended with a non-zero exit code.</summary>
    public class AuthExecuteBadReturnCodeException : Exception
    {
        public AuthExecuteBadReturnCodeException(string tool, int returnCode)
            : base(tool + " " + returnCode)
        {
            Tool = tool;
            ReturnCode = returnCode;
        }

        public string Tool { get; }

        public int ReturnCode { get; }
    }
}
