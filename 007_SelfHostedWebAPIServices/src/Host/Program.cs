using System;

namespace SelfHostedWebAPI
{
    /// <summary>What the web server tells of the program that hosts it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class Program
    {
        /// <summary>The name the web lists the local controller (this machine) under, for sessions no sentinel runs.</summary>
        public static string DefaultControllerName => Environment.MachineName;
    }
}
