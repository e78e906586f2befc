using System;

namespace A
{
    /// <summary>
    /// Facts about the running process.
    /// </summary>
    public static class StaticInformation
    {
        /// <summary>The .NET runtime's version.</summary>
        public static Version FrameworkVersion => Environment.Version;
    }
}
