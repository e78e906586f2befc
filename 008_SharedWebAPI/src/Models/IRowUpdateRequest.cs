using System;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// One grid row asked for by the web client: the row's web ID (session, or session and host)
    /// and the time range its statistics cover. An empty ID asks for the default rows.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public interface IRowUpdateRequest
    {
        string ID { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
    }
}
