/*
 * Reports a host's alert state: the host's integer ID paired with its HasAlert flag, both
 * unchecked read/write properties that default to 0 and false.
 */
namespace Seldevel.Controller
{
    using Seldevel.Model;
    using System.Reflection;
    using global::Utils;
    using Remoting;

    [ConstructClass(ConstructType.BitSerializer)]
    [Obfuscation(ApplyToMembers=true)]
    public class HostHasAlertChangedArgs : IHostHasAlertChangedArgs
    {
        private int _HostID;

        public int HostID
        {
            get { return this._HostID; }
            set { this._HostID = value; }
        }

        private bool _HasAlert;

        public bool HasAlert
        {
            get { return this._HasAlert; }
            set { this._HasAlert = value; }
        }
    }
}
