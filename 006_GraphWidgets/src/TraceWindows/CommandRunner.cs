using System;
using System.IO;
using System.Linq;
using Security;

namespace TraceWindows
{
    /// <summary>
    /// Runs a tool with administrator rights (the helper install: launchctl, cp, chmod, chown...). The tool runs
    /// through a shell that writes its exit code to a file, since the privileged run reports only its start.
    /// </summary>
    public static class CommandRunner
    {
        private const string Shell = "/bin/sh";

        /// <summary>
        /// Runs the tool and returns its exit code. A refused authorisation throws OperationCanceledException; a
        /// non-zero exit code throws AuthExecuteBadReturnCodeException when throwOnError.
        /// </summary>
        public static int Run(Authorization authorization, string tool, string[] args, bool throwOnError = true)
        {
            if (authorization == null)
                throw new OperationCanceledException();
            var statusFile = Path.GetTempFileName();
            try
            {
                // sh -c 'script' tool args...: $0 is the tool, "$@" its arguments.
                var script = "\"$0\" \"$@\"; echo $? > " + Quote(statusFile);
                var shellArgs = new[] { "-c", script, tool }.Concat(args ?? Array.Empty<string>()).ToArray();
                var status = (AuthorizationStatus)authorization.ExecuteWithPrivileges(Shell, AuthorizationFlags.Defaults, shellArgs);
                if (status == AuthorizationStatus.Canceled || status == AuthorizationStatus.Denied || status == AuthorizationStatus.InteractionNotAllowed)
                    throw new OperationCanceledException();
                if (status != AuthorizationStatus.Success)
                    throw new AuthExecuteBadReturnCodeException(tool, (int)status);
                var text = File.Exists(statusFile) ? File.ReadAllText(statusFile).Trim() : string.Empty;
                var exitCode = int.TryParse(text, out var code) ? code : -1;
                if (exitCode != 0 && throwOnError)
                    throw new AuthExecuteBadReturnCodeException(tool, exitCode);
                return exitCode;
            }
            finally
            {
                try
                {
                    File.Delete(statusFile);
                }
                catch
                {
                }
            }
        }

        private static string Quote(string path) => "'" + path.Replace("'", "'\\''") + "'";
    }
}
