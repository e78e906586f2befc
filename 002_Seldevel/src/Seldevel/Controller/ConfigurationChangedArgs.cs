using System;
using System.Net;

namespace Seldevel.Controller
{
    /// <summary>A collector was given another configuration.</summary>
    public class ConfigurationChangedArgs : IConfigurationChangedArgs
    {
        public string CollectorID { get; set; }

        public string ConfigurationID { get; set; }

        public string ConfigurationName { get; set; }
    }
}
