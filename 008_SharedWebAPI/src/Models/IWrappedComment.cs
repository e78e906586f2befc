using Seldevel.Model;

namespace SharedWebAPI.Models
{
    /// <summary>A collector comment together with the web ID of the session it belongs to.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public interface IWrappedComment
    {
        string SessionID { get; }
        IComment Comment { get; }
    }
}
