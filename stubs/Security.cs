// Stand-in for macOS Security (the host, not available here): the called members only.
// Authorization: nobody can be asked for a password here, so rights are granted only to a process
// already running as root, and a privileged tool then runs as this process. Trust is the platform's
// certificate chain check.
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace Security
{
    public enum AuthorizationStatus
    {
        Success = 0,
        InvalidSet = -60001,
        InvalidRef = -60002,
        InvalidTag = -60003,
        InvalidPointer = -60004,
        Denied = -60005,
        Canceled = -60006,
        InteractionNotAllowed = -60007,
        Internal = -60008,
        ExternalizeNotAllowed = -60009,
        InternalizeNotAllowed = -60010,
        InvalidFlags = -60011,
        ToolExecuteFailure = -60031,
        ToolEnvironmentError = -60032,
        BadAddress = -60033,
    }

    [Flags]
    public enum AuthorizationFlags
    {
        Defaults = 0,
        InteractionAllowed = 1 << 0,
        ExtendRights = 1 << 1,
        PartialRights = 1 << 2,
        DestroyRights = 1 << 3,
        PreAuthorize = 1 << 4,
        NoData = 1 << 20,
    }

    public class AuthorizationParameters
    {
        public string PathToSystemPrivilegeTool;
        public string Prompt;
        public string IconPath;
    }

    public class AuthorizationEnvironment
    {
        public string Username;
        public string Password;
        public bool AddToSharedCredentialPool;
    }

    public class Authorization : IDisposable
    {
        private Authorization(bool granted)
        {
            Granted = granted;
        }

        internal bool Granted { get; }

        public IntPtr Handle => IntPtr.Zero;

        private static bool IsRoot => Environment.UserName == "root";

        public static Authorization Create(AuthorizationFlags flags)
        {
            return new Authorization(IsRoot);
        }

        public static Authorization Create(AuthorizationParameters parameters, AuthorizationEnvironment environment, AuthorizationFlags flags)
        {
            return new Authorization(IsRoot);
        }

        // Runs the tool with the rights and waits for it; the status is of starting it, as on the host.
        public int ExecuteWithPrivileges(string pathToTool, AuthorizationFlags flags, string[] args)
        {
            if (!Granted)
                return (int)AuthorizationStatus.InteractionNotAllowed;
            var info = new ProcessStartInfo(pathToTool) { UseShellExecute = false };
            foreach (var a in args ?? Array.Empty<string>())
                info.ArgumentList.Add(a);
            try
            {
                using (var p = Process.Start(info))
                    p.WaitForExit();
                return (int)AuthorizationStatus.Success;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return (int)AuthorizationStatus.ToolExecuteFailure;
            }
        }

        public void Dispose()
        {
        }

        public void Dispose(AuthorizationFlags flags, bool disposing)
        {
        }
    }

    public enum SecTrustResult
    {
        Invalid = 0,
        Proceed = 1,
        Confirm = 2,
        Deny = 3,
        Unspecified = 4,
        RecoverableTrustFailure = 5,
        FatalTrustFailure = 6,
        ResultOtherError = 7,
    }

    public class SecTrust : IDisposable
    {
        private readonly X509Certificate2 certificate;

        internal SecTrust(X509Certificate certificate, X509Chain chain)
        {
            this.certificate = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
        }

        public int Count => 1;

        // Unspecified when the platform trusts the chain, RecoverableTrustFailure when it doesn't.
        public SecTrustResult Evaluate()
        {
            using (var chain = new X509Chain())
                return chain.Build(certificate) ? SecTrustResult.Unspecified : SecTrustResult.RecoverableTrustFailure;
        }

        public void Dispose()
        {
        }
    }
}
