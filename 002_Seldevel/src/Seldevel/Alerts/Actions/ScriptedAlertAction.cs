/*
 * Alert action whose behaviour lives in script functions run by a single HtmlDocument engine owned
 * by the instance. Before each lifecycle call, the start, stop, action and test entry points all
 * bind the same globals: alert name, collector, host, triggering alert, ping server, alert system,
 * a synchronous template renderer and the action itself. Each entry point then invokes the
 * matching script function: PerformStart, PerformStop, PerformAction or TestAlert. Exceptions from
 * start, stop and action go to TriggerContextException, and their tasks still complete normally.
 * The test path lets exceptions reach the caller.
 */
using System;
using System.Diagnostics;
using System.Dynamic;
using System.Reflection;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Model;
using App.Common;
using Seldevel.Settings;
using ISettingsValidatable = Seldevel.Common.ISettingsValidatable;
using Seldevel.Alerts;
using Events2;

namespace Seldevel.Alerts.Actions
{
	[Obfuscation(ApplyToMembers = true)]
	public class ScriptedAlertAction : AlertAction
	{
		/// <summary>
		/// Free-form settings bag persisted through the Setting attribute. This class fixes none of
		/// its members.
		/// </summary>
		private ExpandoObject _settings;

		private HtmlDocument _engine;

		[Setting]
		public ExpandoObject Settings
		{
			get => _settings;
			set => _settings = value;
		}
		
		/// <summary>
		/// Hidden from the settings UI. The private setter means only the constructor assigns it.
		/// </summary>
		[MetaUI.MetaSettingIgnore]
		public HtmlDocument Engine
		{
			get => _engine;
			private set => _engine = value;
		}
		
		public override string TypeID => "ScriptedAlertAction";
		public override string TypeName => "Custom Script";
		
		public ScriptedAlertAction()
		{
			// Created once per action, so script state persists across all lifecycle calls of this
			// instance.
			Engine = new HtmlDocument(null, new []{typeof(Process)});
		}

		public override Task PerformActionAsync(AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			try
			{
				// Globals are rebound on every call, so the script always sees the current
				// property values.
				Engine.SetValue("Alert_Name", Name);
				Engine.SetValue("Alert_Collector", Collector);
				Engine.SetValue("Alert_Host", Host);
				Engine.SetValue("Alert_TriggeringAlert", Alert);
				Engine.SetValue("Alert_PingServer", PingServer);
				Engine.SetValue("Alert_AlertSystem", AlertSystem);
				// Blocks the calling thread until rendering finishes, letting script call it
				// synchronously. GetResult rethrows the original exception rather than an
				// AggregateException.
				Engine.SetValue("Alert_RenderFilePath", new Func<string, string>((string template) => RenderTemplateAsync(template).GetAwaiter().GetResult()));
				Engine.SetValue("Alert_Action", this);
				Engine.InvokeFunction("PerformAction", state, didChange, traceEventArgs);
			}
			catch (Exception e)
			{
				// The error is reported rather than rethrown, so the returned task completes
				// successfully.
				TriggerContextException(e);
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Has no try/catch, so script errors propagate to the caller of the test.
		/// </summary>
		public override Task<string> PerformTestAlertAsync()
		{
			Engine.SetValue("Alert_Name", Name);
			Engine.SetValue("Alert_Collector", Collector);
			Engine.SetValue("Alert_Host", Host);
			Engine.SetValue("Alert_TriggeringAlert", Alert);
			Engine.SetValue("Alert_PingServer", PingServer);
			Engine.SetValue("Alert_AlertSystem", AlertSystem);
			Engine.SetValue("Alert_RenderFilePath", new Func<string, string>((string template) => RenderTemplateAsync(template).GetAwaiter().GetResult()));
			Engine.SetValue("Alert_Action", this);

			// Alert, collector and host are passed as arguments as well as being bound as globals.
			// The script's return value is converted with ToString.
			return Task.FromResult(Engine.InvokeFunction("TestAlert", Alert, Collector, Host).ToString());
		}

		protected override Task PerformStartAsync()
		{
			try
			{
				Engine.SetValue("Alert_Name", Name);
				Engine.SetValue("Alert_Collector", Collector);
				Engine.SetValue("Alert_Host", Host);
				Engine.SetValue("Alert_TriggeringAlert", Alert);
				Engine.SetValue("Alert_PingServer", PingServer);
				Engine.SetValue("Alert_AlertSystem", AlertSystem);
				Engine.SetValue("Alert_RenderFilePath", new Func<string, string>((string template) => RenderTemplateAsync(template).GetAwaiter().GetResult()));
				Engine.SetValue("Alert_Action", this);
				// PerformStart receives no arguments and relies only on the globals bound above.
				Engine.InvokeFunction("PerformStart");
			}
			catch (Exception e)
			{
				TriggerContextException(e);
			}

			return Task.CompletedTask;
		}

		protected override Task PerformStopAsync()
		{
			try
			{
				Engine.SetValue("Alert_Name", Name);
				Engine.SetValue("Alert_Collector", Collector);
				Engine.SetValue("Alert_Host", Host);
				Engine.SetValue("Alert_TriggeringAlert", Alert);
				Engine.SetValue("Alert_PingServer", PingServer);
				Engine.SetValue("Alert_AlertSystem", AlertSystem);
				Engine.SetValue("Alert_RenderFilePath", new Func<string, string>((string template) => RenderTemplateAsync(template).GetAwaiter().GetResult()));
				Engine.SetValue("Alert_Action", this);
				
				// PerformStop, like PerformStart, receives no arguments, so any state it needs
				// must come from globals or the engine's persisted script state.
				Engine.InvokeFunction("PerformStop");
			}
			catch (Exception e)
			{
				TriggerContextException(e);
			}

			return Task.CompletedTask;
		}

	}
}
