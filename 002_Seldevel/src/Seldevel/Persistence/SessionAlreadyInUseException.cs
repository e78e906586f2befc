using System;

namespace Seldevel.Persistence
{
    /// <summary>Another instance holds the squad (or session) open.</summary>
    public class SessionAlreadyInUseException : Exception
    {
        public SessionAlreadyInUseException(string message) : base(message)
        {
        }
    }
}
