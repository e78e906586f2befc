using System;

namespace AppShell
{
    /// <summary>An error met during the launch that does not end it; each is reported on its own.</summary>
    public class StartupError : Exception
    {
        public StartupError(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
