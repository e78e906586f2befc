/*
 * Base class for alert conditions whose options are kept as settings. Init copies the ID, name and
 * condition type from a stored config, keeps the alert, collector, host and ping server, and then
 * calls the LoadFromConfig hook. StartAsync and StopAsync check and flip the Started flag before
 * calling the subclass start and stop hooks. GetConfig turns the current settings back into a
 * config object, and NewSampleAsync receives each sample with its timestamp.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Collector;
using Events2;
using Seldevel.Settings;

namespace Seldevel.Alerts
{
    [Obfuscation(ApplyToMembers = true)]
    public abstract partial class AlertCondition : SettingsBase
    {
        public abstract string TypeID { get; }
        public abstract string TypeName { get; }

        public int ConfigID
        {
            get { return _configID; }
            set { _configID = value; }
        }
        private int _configID = 0;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _name = string.Empty;

        public string ConditionType
        {
            get { return _conditionType; }
            set { _conditionType = value; }
        }
        private string _conditionType = string.Empty;

        [MetaUI.MetaSettingIgnore()]
        public Controller.IPingServer PingServer
        {
            get { return _pingServer; }
            set { _pingServer = value; }
        }
        private Controller.IPingServer _pingServer = null;

        [MetaUI.MetaSettingIgnore()]
        public Alert Alert
        {
            get { return _alert; }
            set { _alert = value; }
        }
        private Alert _alert = null;

        public CollectorService Collector
        {
            get { return _collector; }
            // Collector and Host have private setters, so Init is the only place that assigns
            // them.
            private set { _collector = value; }
        }
        private CollectorService _collector = null;

        public HostEntry Host
        {
            get { return _host; }
            private set { _host = value; }
        }
        private HostEntry _host = null;

        public bool Started
        {
            get { return _started; }
            private set { _started = value; }
        }
        private bool _started = false;

        [MetaUI.MetaSettingIgnore()]
        public AlertState CurrentConditionState
        {
            get { return _currentConditionState; }
            set { _currentConditionState = value; }
        }
        private AlertState _currentConditionState = AlertState.None;

        /// <summary>
        /// Data is never assigned in this class, so subclasses must fill it before use.
        /// </summary>
        protected string Data;


        /// <summary>
        /// Call Init before StartAsync, because StartAsync throws while Alert is still null.
        /// </summary>
        public void Init(Alert alert, AlertConditionConfig config, CollectorService collector, HostEntry host, Controller.IPingServer pingServer)
        {
            PingServer = pingServer;
            ConfigID = config.ID;
            Name = config.Name;
            ConditionType = config.ConditionType;
            Alert = alert;
            Collector = collector;
            Host = host;

            // LoadFromConfig runs last, so an override can already read Name, Alert, Collector and
            // Host.
            LoadFromConfig(config);
        }

        protected virtual void LoadFromConfig(AlertConditionConfig config) { }


        public async Task StartAsync()
        {
            if (Started)
                throw new Exception("Condition already started.");

            if (Alert == null)
                throw new Exception("Alert is null.");

            // Started is set before the await, so a second StartAsync during startup throws. If
            // PerformStartAsync fails, Started stays true.
            Started = true;
            await PerformStartAsync();
        }

        public async Task StopAsync()
        {
            if (!Started)
                throw new Exception("Condition already stopped.");

            // Started is cleared before the stop hook runs, so StartAsync is accepted again even
            // while PerformStopAsync is still running.
            Started = false;
            await PerformStopAsync();
        }

        /// <summary>
        /// The default start and stop hooks finish at once, so subclasses override only the ones
        /// they need.
        /// </summary>
        protected virtual Task PerformStartAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task PerformStopAsync()
        {
            return Task.CompletedTask;
        }


        public virtual AlertConditionConfig GetConfig()
        {
            // The serialized settings become ConfigData, a null Name becomes an empty string, and
            // ConditionType is copied unchanged.
            var data = SerializeAsJObject();

            var dArlert = new AlertConditionConfig
            {
                ID = ConfigID,
                Name = Name ?? string.Empty,
                ConditionType = ConditionType,
                ConfigData = data
            };

            return dArlert;
        }


        /// <summary>
        /// Called as samples are created.
        /// </summary>
        public virtual Task NewSampleAsync(float sample, DateTime timestamp)
        {
            // By default samples are ignored, and conditions that react to data override this
            // method.
            return Task.CompletedTask;
        }
    }
}
