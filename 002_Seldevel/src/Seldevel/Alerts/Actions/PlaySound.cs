/*
 * Plays an alert sound by passing the configured file path to a callback that the hosting code
 * supplies. The class does no playback itself. The callback is checked when the action starts and
 * again before each play, and an exception is thrown if it is unset. Real runs and test runs both
 * go through DoPlay.
 */
using System;
using System.Threading.Tasks;
using Seldevel.Model;
using cn = Seldevel.Common;
using ss = Seldevel.Settings;
using ui = MetaUI;
using ds = Events2;

namespace Seldevel.Alerts.Actions
{
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	public class PlaySound : AlertAction
	{
		/// <summary>
		/// Receives SoundFile exactly as stored, by default "buzzer.mp3".
		/// </summary>
		public delegate void HandleSoundCallbackDelegate(string soundFilePath);


		private string m_soundFile;
		private HandleSoundCallbackDelegate m_handleSoundCallback;


		public override string TypeID
		{
			get { return @"com.fenranexllc.seldevel.alert.action.PlaySound"; }
		}

		public override string TypeName
		{
			get { return Strings.Feature_ActionPath_Action_PlaySound_TypeName; }
		}

		[ss.SettingAttribute(@"buzzer.mp3", cn.ProductOS.NotSpecified, true)]
		public string SoundFile
		{
			get { return m_soundFile; }
			set { m_soundFile = value; }
		}


		/// <summary>
		/// Assigned in code at runtime rather than stored as a setting, so it is marked to be
		/// ignored by the settings UI metadata.
		/// </summary>
		[ui.MetaSettingIgnore]
		public HandleSoundCallbackDelegate HandleSoundCallback
		{
			get { return m_handleSoundCallback; }
			set { m_handleSoundCallback = value; }
		}

		private void CheckHandlerSet()
		{
			if (HandleSoundCallback == null)
			{
				throw new Exception(Strings.Feature_Alerts_Action_PlaySound_Error_HandlerNotSet);
			}
		}

		protected override Task PerformStartAsync()
		{
			CheckHandlerSet();

			return Task.CompletedTask;
		}

		public override Task PerformActionAsync(ds.AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			// Set before DoPlay, so the description is already in place even if the callback
			// throws.
			LastPerformResultDescription = Strings.Feature_Alerts_Action_PlaySound_Result + SoundFile;

			DoPlay();

			return Task.CompletedTask;
		}

		private void DoPlay()
		{
			CheckHandlerSet();

			// Invoked synchronously: the completed task is returned only after the callback itself
			// returns.
			HandleSoundCallback(SoundFile);
		}


		public override Task<string> PerformTestAlertAsync()
		{
			var json = new Newtonsoft.Json.Linq.JObject();
			DoPlay();
			json[Strings.Feature_Alerts_Action_PlaySound_TestResult_StatusKey] = Strings.Feature_Alerts_Action_PlaySound_TestResult_StatusValue;
			return Task.FromResult(json.ToString());
		}
	}
}
