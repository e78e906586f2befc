/*
 * Tracks a cancellable operation: raises ProgressChanged and exposes ContractID and LoaderID, of
 * which only ContractID is a numbered member.
 */
using Remoting;
using System.Reflection;
using Events2;
using Seldevel.Controller;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IProgressInfo
    {
        event ProgressChangedEventHandler ProgressChanged;

        [Member(1)]
        string ContractID { get; set; }
        string LoaderID { get; }

        void Cancel();
    }
}
