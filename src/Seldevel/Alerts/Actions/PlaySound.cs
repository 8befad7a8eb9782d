/*
 * Plays a configured sound by passing its file name to a callback supplied from outside this
 * action. The callback runs on start, on each trigger and on test, and each call throws when no
 * callback has been set.
 */
using System;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using MetaUI;

namespace Seldevel.Alerts.Actions {
	public class PlaySound : AlertAction {

		public delegate void HandleSoundCallbackDelegate(string soundFilePath);

		public PlaySound() { }


		public override string TypeID {
			get { return "play_sound_alert"; }
		}

		public override string TypeName {
			get { return "Play Sound"; }
		}

		[Setting("buzzer.mp3")]
		public string SoundFile { get; set; }

		/// <summary>
		/// Excluded from settings; it must be assigned before start, or every play throws.
		/// </summary>
		[MetaSettingIgnore()]
		public HandleSoundCallbackDelegate HandleSoundCallback { get; set; }

		private void CheckHandlerSet() {
			if (HandleSoundCallback == null)
				throw new Exception("No callback to handle playing a sound was defined.");
		}

		/// <summary>
		/// Starting the action also plays the sound once.
		/// </summary>
		protected override void PerformStart() {
			CheckHandlerSet();
			HandleSoundCallback(SoundFile);
		}

		public override void PerformAction(CoreLib.StubScope state, bool didChange, ITraceEventArgs traceEventArgs) {
			LastPerformResultDescription = string.Format("Played '{0}'", SoundFile);
			DoPlay();
		}

		private void DoPlay() {
			CheckHandlerSet();
			HandleSoundCallback(SoundFile);
		}

		public override string PerformTestAlert() {
			DoPlay();
			return null;
		}

		protected override void PerformStop() {}
	}
}
