/*
 * Holds the outcome of an authentication test, including any error text and whether the client was
 * deleted.
 */
namespace MagHubShared
{
    public class MagHubAuthenticationTestResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public bool ClientDeleted { get; set; }
    }
}
