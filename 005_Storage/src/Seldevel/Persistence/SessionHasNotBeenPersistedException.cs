using System;

namespace Seldevel.Persistence
{
    public class SessionHasNotBeenPersistedException : Exception
    {
        public SessionHasNotBeenPersistedException(string message) : base(message)
        {
        }
    }
}
