using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Events2;
using HandlebarsDotNet;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Base of the alert actions: what an alert does when its condition's state fires the action's
    /// <see cref="StateTrigger"/>. Its [Setting] properties are its stored configuration; templates
    /// in them (<c>{{Host.PreferredName}}</c>, <c>{{#each ...}}</c>) are Handlebars templates rendered
    /// against an <see cref="AlertTemplateDataSource"/>.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class AlertAction : SettingsBase
    {
        public abstract string TypeID { get; }

        public abstract string TypeName { get; }

        /// <summary>True when the action can be configured for a cloud agent.</summary>
        public virtual bool CloudAccessible => false;

        /// <summary>True when the action is performed by the client (the UI), not by the server.</summary>
        public virtual bool ClientSide => false;

        [MetaUI.MetaSettingIgnore]
        public int ConfigID { get; set; }

        [MetaUI.MetaSettingIgnore]
        public string Name { get; set; } = string.Empty;

        [MetaUI.MetaSettingIgnore]
        public string ActionType { get; set; } = string.Empty;

        [MetaUI.MetaSettingIgnore]
        public ConditionStateTrigger StateTrigger { get; set; } = ConditionStateTrigger.OnStartFailing;

        [MetaUI.MetaSettingIgnore]
        public ICollector Collector { get; set; }

        [MetaUI.MetaSettingIgnore]
        public IHost Host { get; set; }

        [MetaUI.MetaSettingIgnore]
        public Alert Alert { get; set; }

        [MetaUI.MetaSettingIgnore]
        public IPingServer PingServer { get; set; }

        [MetaUI.MetaSettingIgnore]
        public IAlertSystem AlertSystem { get; set; }

        [MetaUI.MetaSettingIgnore]
        public ILicenseService LicenseService { get; set; }

        /// <summary>What the last performance did, for the alert log.</summary>
        [MetaUI.MetaSettingIgnore]
        public string LastPerformResultDescription { get; set; } = string.Empty;

        [MetaUI.MetaSettingIgnore]
        public bool Started { get; private set; }

        /// <summary>Raised when the action fails outside of a call (a queued request, a background write).</summary>
        public event Action<AlertAction, Exception> ContextException;

        public void Init(Alert alert, AlertActionConfig config, ICollector collector, IHost host)
        {
            Alert = alert;
            Collector = collector;
            Host = host;
            if (config != null)
            {
                ConfigID = config.ID;
                Name = config.Name ?? string.Empty;
                if (!string.IsNullOrEmpty(config.ActionType))
                    ActionType = config.ActionType;
                StateTrigger = config.StateTrigger ?? ConditionStateTrigger.OnStartFailing;
                LoadFromConfig(config);
            }
        }

        protected virtual void LoadFromConfig(AlertActionConfig config)
        {
            PopulateFromJObject(config.ConfigData);
        }

        public virtual AlertActionConfig GetConfig()
        {
            return new AlertActionConfig
            {
                ID = ConfigID,
                Name = Name ?? string.Empty,
                ActionType = string.IsNullOrEmpty(ActionType) ? TypeID : ActionType,
                StateTrigger = StateTrigger,
                ConfigData = SerializeAsJObject()
            };
        }

        public async Task StartAsync()
        {
            if (Started)
                throw new AlertException("Action already started.");
            Started = true;
            await PerformStartAsync();
        }

        public async Task StopAsync()
        {
            if (!Started)
                return;
            Started = false;
            await PerformStopAsync();
        }

        protected virtual Task PerformStartAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task PerformStopAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>Performs the action for a state of the alert's condition.</summary>
        /// <param name="state"><see cref="AlertState.Action"/> while the condition fails, else <see cref="AlertState.None"/>.</param>
        /// <param name="didChange">True when the state has just changed.</param>
        /// <param name="traceEventArgs">The trace result that was evaluated.</param>
        public abstract Task PerformActionAsync(AlertState state, bool didChange, ITraceEventArgs traceEventArgs);

        /// <summary>
        /// What the server does for a client-side action: the client performs it; the server only
        /// records that it was handed over.
        /// </summary>
        public virtual Task StubPerformActionAsync(AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            LastPerformResultDescription = string.Empty;
            return Task.CompletedTask;
        }

        /// <summary>Performs the action once as a test and returns a JSON text describing the result.</summary>
        public abstract Task<string> PerformTestAlertAsync();

        protected void TriggerContextException(Exception exception)
        {
            LastPerformResultDescription = exception.Message;
            var handler = ContextException;
            if (handler != null)
            {
                handler(this, exception);
                return;
            }
            if (Alert != null)
            {
                // Reported in the alert log, not thrown: the failure happened outside the caller's flow.
                _ = Alert.WriteToAlertEventLogAsync(this, exception.Message);
            }
        }

        public AlertTemplateDataSource CreateDefaultTemplateDataSource()
        {
            return new AlertTemplateDataSource
            {
                AlertAction = this,
                Collector = Collector,
                Host = Host ?? Collector?.TargetHost,
                AlertName = Alert?.Name ?? Name,
                Now = global::Utils.Clock.Now,
            };
        }

        /// <summary>Renders a template against a data source (the default one when null).</summary>
        /// <param name="template">The template text.</param>
        /// <param name="dataSource">The values the template names.</param>
        /// <param name="extraData">Further values, by name, added to those of the data source.</param>
        /// <param name="htmlEncode">True to HTML-encode the values put in the text.</param>
        public async Task<string> RenderTemplateAsync(string template, AlertTemplateDataSource dataSource = null, IDictionary<string, object> extraData = null, bool htmlEncode = false)
        {
            if (string.IsNullOrEmpty(template))
                return template ?? string.Empty;
            dataSource = dataSource ?? CreateDefaultTemplateDataSource();
            await dataSource.BuildAsync();
            var configuration = new HandlebarsConfiguration { NoEscape = !htmlEncode };
            return Render(configuration, template, dataSource, extraData);
        }

        /// <summary>
        /// Renders a file path template: each value put in the text is made safe for a file name, so
        /// a value never adds a folder or an illegal character.
        /// </summary>
        public async Task<string> RenderTemplateFilePathAsync(string template, AlertTemplateDataSource dataSource = null, IDictionary<string, object> extraData = null)
        {
            if (string.IsNullOrEmpty(template))
                return template ?? string.Empty;
            dataSource = dataSource ?? CreateDefaultTemplateDataSource();
            await dataSource.BuildAsync();
            var configuration = new HandlebarsConfiguration { TextEncoder = new FileNameEncoder() };
            return Render(configuration, template, dataSource, extraData);
        }

        private static string Render(HandlebarsConfiguration configuration, string template, AlertTemplateDataSource dataSource, IDictionary<string, object> extraData)
        {
            var handlebars = Handlebars.Create(configuration);
            var compiled = handlebars.Compile(template);
            return compiled(ToTemplateData(dataSource, extraData));
        }

        private static object ToTemplateData(AlertTemplateDataSource dataSource, IDictionary<string, object> extraData)
        {
            if (extraData == null || extraData.Count == 0)
                return dataSource;
            var data = new Dictionary<string, object>();
            foreach (var property in dataSource.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0)
                    data[property.Name] = property.GetValue(dataSource);
            }
            foreach (var pair in extraData)
                data[pair.Key] = pair.Value;
            return data;
        }

        /// <summary>Writes each value with the characters a file name can't hold replaced.</summary>
        private sealed class FileNameEncoder : ITextEncoder
        {
            private static readonly HashSet<char> Invalid = new HashSet<char>(
                Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }));

            private static char Map(char c) => Invalid.Contains(c) || char.IsControl(c) ? '_' : c;

            public void Encode(StringBuilder text, TextWriter target)
            {
                for (int i = 0; i < text.Length; i++)
                    target.Write(Map(text[i]));
            }

            public void Encode(string text, TextWriter target)
            {
                foreach (char c in text)
                    target.Write(Map(c));
            }

            public void Encode<T>(T text, TextWriter target) where T : IEnumerator<char>
            {
                while (text.MoveNext())
                    target.Write(Map(text.Current));
            }
        }
    }
}
