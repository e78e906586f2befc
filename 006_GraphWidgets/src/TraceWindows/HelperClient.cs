using System;
using System.Threading.Tasks;
using IxdaRex.Mac;
using Security;

namespace TraceWindows
{
    /// <summary>
    /// The application's side of the helper service: whether it runs as a client of the service (the service
    /// is installed and this is not the service process), and the administrator rights the install asks for.
    /// </summary>
    public static class HelperClient
    {
        /// <summary>The outcome of asking for administrator rights.</summary>
        public class AuthorizeResult
        {
            private readonly Authorization authorization;
            private readonly AuthorizationStatus status;

            public AuthorizeResult(Authorization authorization, AuthorizationStatus status)
            {
                this.authorization = authorization;
                this.status = status;
            }

            public Authorization GetAuthorization() => authorization;

            public AuthorizationStatus GetStatus() => status;

            public override string ToString() => status.ToString();
        }

        /// <summary>Asks for administrator rights (the system asks the user); off the main thread.</summary>
        public static Task<AuthorizeResult> AuthorizeAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    var flags = AuthorizationFlags.InteractionAllowed | AuthorizationFlags.ExtendRights | AuthorizationFlags.PreAuthorize;
                    var authorization = Authorization.Create(flags);
                    return authorization == null
                        ? new AuthorizeResult(null, AuthorizationStatus.Denied)
                        : new AuthorizeResult(authorization, AuthorizationStatus.Success);
                }
                catch (OperationCanceledException)
                {
                    return new AuthorizeResult(null, AuthorizationStatus.Canceled);
                }
            });
        }

        /// <summary>Whether this process works as a client of the installed helper service.</summary>
        public static bool IsClientRunning() => !CommandLineOptions.Instance.ServiceMode && DaemonInstaller.IsPlistInstalled;

        public static bool B() => IsClientRunning();
    }
}
