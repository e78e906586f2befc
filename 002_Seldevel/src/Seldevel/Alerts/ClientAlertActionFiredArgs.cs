/*
 * Holds the details of one fired alert action as a mutable record implementing
 * IClientAlertActionEventArgs: which alert, host, session and action it concerns, the action in
 * serialized form, how its condition came out, trace data, and data-source values such as history
 * text and quality details. Every property is a plain get/set over its own field, with no checks
 * or links between them. Values stay at zero, false or null until a caller assigns them, and
 * nothing here requires an order of assignment.
 */
using Newtonsoft.Json;


using Seldevel.Model;

namespace Seldevel.Alerts
{
  [Remoting.ConstructClass(Remoting.ConstructType.NoPathToOutput)]
  [System.Reflection.Obfuscation(ApplyToMembers = true)]
  public class ClientAlertActionFiredArgs : IClientAlertActionEventArgs
  {
    private int alertID;
    private string alertName;

    private int hostID;
    private string sessionID;

    private int alertActionID;
    private string alertActionType;
    /// <summary>
    /// Kept as a string next to the action type name; this class never parses it or checks it
    /// against the type.
    /// </summary>
    private string serializedAlertAction;

    /// <summary>
    /// Passed and changed are separate flags that nothing here keeps consistent, so a caller can
    /// set either one alone.
    /// </summary>
    private bool conditionStatePassed;
    private bool conditionStateChanged;

    private ITraceEventArgs traceEventArgs;

    //Alert data sources
    private string _historyData;

    public int AlertID { get => alertID; set => alertID = value; }
    public string AlertName { get => alertName; set => alertName = value; }
    public int HostID { get => hostID; set => hostID = value; }
    public string SessionID { get => sessionID; set => sessionID = value; }
    public int AlertActionID { get => alertActionID; set => alertActionID = value; }
    public string AlertActionType { get => alertActionType; set => alertActionType = value; }

    public string SerializedAlertAction { get => serializedAlertAction; set => serializedAlertAction = value; }

    public bool ConditionStatePassed { get => conditionStatePassed; set => conditionStatePassed = value; }

    public bool ConditionStateChanged { get => conditionStateChanged; set => conditionStateChanged = value; }

    public ITraceEventArgs TraceEventArgs { get => traceEventArgs; set => traceEventArgs = value; }

    //Alert data sources
    public string HistoryData
    {
      get => _historyData;
      set => _historyData = value;
    }

    private string _agentName;
    public string AgentName
    {
      get => _agentName;
      set => _agentName = value;
    }
    private string _latestQuality;
    public string LatestQuality
    {
      get => _latestQuality;
      set => _latestQuality = value;
    }
    private string _qualityDefinition;
    public string QualityDefinition
    {
      get => _qualityDefinition;
      set => _qualityDefinition = value;
    }
    /// <summary>
    /// The numeric ID and the QualityDefinition string are stored independently; setting one does
    /// not update the other.
    /// </summary>
    private int _qualityDefinitionId;
    public int QualityDefinitionId
    {
      get => _qualityDefinitionId;
      set => _qualityDefinitionId = value;
    }
    private float _qualityScore;
    public float QualityScore
    {
      get => _qualityScore;
      set => _qualityScore = value;
    }

    #region IClientAlertActionEventArgs Members
    /// <summary>
    /// Set and read only through the property below, which fills out the interface region.
    /// </summary>
    string _conditionConfig;

    public string ConditionConfig { get => _conditionConfig; set => _conditionConfig = value; }
    #endregion
  }
}
