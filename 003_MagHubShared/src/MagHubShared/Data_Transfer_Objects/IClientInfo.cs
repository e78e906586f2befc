using System;

namespace MagHubShared.Data_Transfer_Objects
{
    /// <summary>
    /// What a client tells the hub about itself.
    /// </summary>
    public interface IClientInfo
    {
        DateTime LastMessageDateTime { get; set; }

        bool ServiceRunning { get; set; }

        int Platform { get; set; }

        string Version { get; set; }

        string MachineID { get; set; }

        string MachineName { get; set; }
    }
}
