/*
 * Builds the history text for an alert email from an alert condition's settings. The constructor
 * reads the history window in seconds, defaulting to 3600, and a JSON previous route when one is
 * present. Create copies the action, collector, host and name from a default source and turns HTML
 * on. BuildAsync must finish before HistoryData is read, since HistoryData is null until then. It
 * asks the collector for its data time range and fetches HTML or text history for the window
 * ending there, passing route host IDs only for route conditions.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Seldevel.Common;

namespace Seldevel.Alerts
{
  [System.Reflection.Obfuscation(ApplyToMembers = true)]
  public class EmailAlertTemplateDataSource : AlertTemplateDataSource
  {
    bool _isHtml;
    readonly string _alertConditionType;
    readonly int _alertConditionQuantity;
    readonly CacheEntries.RouteEntry _previousRoute;

    string _historyData;

    public EmailAlertTemplateDataSource(AlertConditionConfig alertConditionConfig)
    {
      _alertConditionType = alertConditionConfig.ConditionType;

      //Quantity data already contains converted seconds.
      int quantity = 3600; // Default size: 1 hour.
      // A null value under the key keeps the one-hour default.
      if (alertConditionConfig.ConfigData[Definitions.Alerts.ConditionDataKeys.QuantityKey] != null)
      {
        // The value is parsed as a float and then rounded to the nearest integer, with halves
        // going to the even one: "90.5" gives 90 and "91.5" gives 92.
        quantity = Convert.ToInt32(float.Parse(alertConditionConfig.ConfigData[Definitions.Alerts.ConditionDataKeys.QuantityKey].ToString()));
      }
      if (alertConditionConfig.ConfigData[Definitions.Alerts.ConditionDataKeys.PrevRouteKey] != null)
      {
        // When the key is absent or null, _previousRoute stays null, and
        // BuildRouteHostsArrayIfRequired then uses an empty array.
        _previousRoute = JsonConvert.DeserializeObject<CacheEntries.RouteEntry>(alertConditionConfig.ConfigData[Definitions.Alerts.ConditionDataKeys.PrevRouteKey].ToString());
      }

      _alertConditionQuantity = quantity;
    }

    public bool IsHtml
    {
      get { return _isHtml; }
      set { _isHtml = value; }
    }

    public string AlertConditionType => _alertConditionType;

    public int AlertConditionQuantity => _alertConditionQuantity;

    public CacheEntries.RouteEntry PreviousRoute => _previousRoute;

    /// <summary>
    /// This is null until BuildAsync has completed on this instance.
    /// </summary>
    public override string HistoryData => _historyData;

    public static EmailAlertTemplateDataSource Create(AlertTemplateDataSource defaultSource, AlertConditionConfig alertConditionConfig)
    {
      // The constructor reads the config before the initializer runs. defaultSource.Collector must
      // be non-null because AgentName dereferences it. A positive HubSentinelID selects the
      // sentinel's name, and any other value selects a string-table entry.
      var source = new EmailAlertTemplateDataSource(alertConditionConfig)
      {
        AlertAction = defaultSource.AlertAction,
        Collector = defaultSource.Collector,
        Host = defaultSource.Host,
        AlertName = defaultSource.AlertName,
        IsHtml = true,
        AgentName = defaultSource.Collector.HubSentinelID > 0 ? defaultSource.Collector.GetSentinelName() : App.Strings.StringTable.GetString1065()
      };

      return source;
    }

    private int[] BuildRouteHostsArrayIfRequired()
    {
      // Any non-route condition gets null. A route condition without a previous route gets an
      // empty array, so these two cases reach the collector differently.
      if (this.AlertConditionType != Definitions.Alerts.AlertConditionTypes.Route)
      {
        return null;
      }

      int[] routeHosts = PreviousRoute != null ? PreviousRoute.ToRoute().GetHostIDs() : Array.Empty<int>();
      return routeHosts;
    }

    private async Task<string> TextHistoryDataAsync()
    {
      var timeRange = await this.Collector.GetDataTemporalsAsync();
      // The window ends at the collector's latest data time and reaches back
      // AlertConditionQuantity seconds. For example, an end of 12:00 with 3600 seconds asks for
      // 11:00 to 12:00.
      return await this.Collector.GetTextHistoryDataAsync(
        timeRange.End - TimeSpan.FromSeconds(this.AlertConditionQuantity),
        timeRange.End,
        this.BuildRouteHostsArrayIfRequired()
      );
    }

    private async Task<string> HtmlHistoryDataAsync()
    {
      var timeRange = await this.Collector.GetDataTemporalsAsync();
      return await this.Collector.GetHtmlHistoryDataAsync(
        timeRange.End - TimeSpan.FromSeconds(this.AlertConditionQuantity),
        timeRange.End,
        this.BuildRouteHostsArrayIfRequired()
      );
    }

    /// <summary>
    /// Instances made through Create always take the HTML branch. One built with the constructor
    /// alone has IsHtml false and takes the text branch.
    /// </summary>
    public override async Task BuildAsync()
    {
      var historyData = this.IsHtml
        ? await this.HtmlHistoryDataAsync()
        : await this.TextHistoryDataAsync();

      this._historyData = historyData;
    }
  }
}
