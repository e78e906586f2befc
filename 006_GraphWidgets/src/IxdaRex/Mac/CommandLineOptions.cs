using System;
using System.Collections.Generic;
using System.Linq;
using App.StringTables;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The options the program was started with. The same executable runs as the application,
    /// as the helper service (launchd starts it with the service option) or as the service of
    /// the signed-in user only (local service), and is relaunched by the exception reporter
    /// with the frozen-exception option and the report's file. An option is "name value" or
    /// "name=value"; a switch has no value.
    /// </summary>
    public class CommandLineOptions
    {
        /// <summary>Runs as the helper service (no windows; clients connect to it).</summary>
        public const string ServiceOption = "--service";

        /// <summary>Runs as the service of the signed-in user.</summary>
        public const string LocalServiceOption = "--local-service";

        /// <summary>The folder to keep the application's data in instead of the usual one.</summary>
        public const string AppDataPathOption = "--data-path";

        private static readonly Lazy<CommandLineOptions> instance =
            new Lazy<CommandLineOptions>(() => new CommandLineOptions(Environment.GetCommandLineArgs().Skip(1)));

        public static CommandLineOptions Instance => instance.Value;

        public CommandLineOptions(IEnumerable<string> args)
        {
            var list = (args ?? Enumerable.Empty<string>()).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                string name = list[i];
                string value = null;
                int eq = name.IndexOf('=');
                if (eq > 0)
                {
                    value = name.Substring(eq + 1);
                    name = name.Substring(0, eq);
                }

                if (name == ServiceOption)
                    ServiceMode = true;
                else if (name == LocalServiceOption)
                    LocalServiceMode = true;
                else if (name == AppDataPathOption)
                    AppDataPath = value ?? Next(list, ref i);
                else if (IsFrozenExceptionOption(name))
                    HandleFrozenException = value ?? Next(list, ref i);
                else
                    Unrecognised.Add(list[i]);
            }
        }

        public bool ServiceMode { get; private set; }

        public bool LocalServiceMode { get; private set; }

        public string AppDataPath { get; private set; }

        /// <summary>The crash report to show: a file prefix and path, or base64 JSON.</summary>
        public string HandleFrozenException { get; private set; }

        /// <summary>Arguments that are no option of the program (the system adds some, e.g. -psn_).</summary>
        public List<string> Unrecognised { get; } = new List<string>();

        /// <summary>The option the exception reporter relaunches the program with.</summary>
        private static bool IsFrozenExceptionOption(string name)
        {
            string option = StringCache.go();
            return !string.IsNullOrWhiteSpace(option) && name == option;
        }

        private static string Next(List<string> list, ref int i)
        {
            if (i + 1 < list.Count)
                return list[++i];
            return null;
        }
    }
}
