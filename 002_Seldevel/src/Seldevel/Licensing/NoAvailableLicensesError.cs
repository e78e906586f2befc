using System;

namespace Seldevel.Licensing
{
    /// <summary>
    /// The licence server's refusal when every licence of the account is in use; the application shows its
    /// message before the licence key window.
    /// </summary>
    public class NoAvailableLicensesError : Exception
    {
        public NoAvailableLicensesError(string message) : base(message)
        {
        }

        public NoAvailableLicensesError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
