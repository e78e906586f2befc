/*
 * One license as the application sees it. It offers tier checks for free, standard, pro and
 * sidekick modes, cloud-connect and maintenance checks, and lookups of server flags and values. It
 * also offers apply, lock, refresh and overuse actions.
 */
using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Licensing
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public partial interface ILicense : IDisposable
    {
        void Apply(LicenseStatusMode effectiveMode);

        void ContinueOveruse();

        void RefreshFromServer();

        /// <param name="FlagName"></param>
        Boolean HasServerFlag(String FlagName);
        
        /// <param name="ParamName"></param>
        string ServerValue(String ParamName);

        void LockLicense();

        Boolean IsFreeMode();

        Boolean IsStdMode();

        Boolean IsProMode();

        Boolean IsSidekickMode();

        Boolean IsCloudConnectEnabled();

        Boolean IsMaintenanceActive();
    }
}
