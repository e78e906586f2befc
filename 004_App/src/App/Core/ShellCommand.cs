using System;
using System.Diagnostics;

namespace App.Core
{
    public static class ShellCommand
    {
        static Process run(string cmd)
        {
            var split = cmd.Split(new char[0], 2, StringSplitOptions.RemoveEmptyEntries);
            string file = split[0]; string args = split.Length > 1 ? split[1] : Messages.f();
            return run(file, new[] { args });
        }

        public static string ReadOutput(string cmd)
        {
            using (var process = run(cmd))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }
        static Process run(string file, params string[] args)
        {
            var p = new Process
            {
                StartInfo = new ProcessStartInfo(file, string.Join(Messages.C(), args))
                {
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                }
            };
            p.Start();
            return p;
        }

        public static string ReadOutput(string cmd, params string[] args)
        {
            using (var process = run(cmd, args))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }

        public static async System.Threading.Tasks.Task<string> ReadOutputAsync(string cmd)
        {
            using (var process = run(cmd))
            {
                return await process.StandardOutput.ReadToEndAsync();
            }
        }
        public static async System.Threading.Tasks.Task<string> ReadOutputAsync(string cmd, params string[] args)
        {
            using (var process = run(cmd, args))
            {
                return await process.StandardOutput.ReadToEndAsync();
            }
        }

    }
}
