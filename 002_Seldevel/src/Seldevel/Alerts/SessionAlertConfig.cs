/*
 * Pairs an alert ID with a host ID as plain get/set properties for ISessionAlertConfig; both
 * default to zero and neither is validated.
 */
using Newtonsoft.Json;

using Remoting;


namespace Seldevel.Alerts
{
  [Remoting.ConstructClass(Remoting.ConstructType.NoPathToOutput)]
  [System.Reflection.Obfuscation(ApplyToMembers = true)]
  public class SessionAlertConfig : ISessionAlertConfig
  {
    private int alertID;
    private int hostID;

    public int AlertID { get => alertID; set => alertID = value; }
    public int HostID { get => hostID; set => hostID = value; }
  }
}
