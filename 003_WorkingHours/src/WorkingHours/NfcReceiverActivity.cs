/*
 * Handles an NFC tag whose NDEF data matches the app's MIME type, and turns it into a timer action
 * for a project. The tag's cached NDEF message is read on a background task. The first usable
 * record supplies an action name and a project id, taken either from a MIME payload or from a
 * URI's action and task values. The action name is mapped to a WatchAction, which is applied on
 * the UI thread. The activity finishes at once, without waiting for the task.
 */
using Android.Nfc;
using Android.Nfc.Tech;

namespace WorkingHours
{
	[Android.App.Activity(Theme = "@android:style/Theme.Translucent", Exported = true)]
	[Android.App.IntentFilter(new[] { NfcAdapter.ActionNdefDiscovered }, Categories = new[] { Android.Content.Intent.CategoryDefault }, DataMimeTypes = new[] { NfcModes.MimeType })]
	internal sealed class NfcReceiverActivity : AndroidX.Fragment.App.FragmentActivity
	{
		protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			var tag = MeltaRo.Tools.GetParcelableExtraCompat<Android.Nfc.Tag>(Intent!, NfcAdapter.ExtraTag);
			if (tag != null)
			{
				_ = Task.Run(() =>
				{
					var ndef = Ndef.Get(tag).CachedNdefMessage;
					foreach (var record in ndef.GetRecords()!)
					{
						var mimeType = record.ToMimeType();
						string? actionName;
						string? projectId;
						if (mimeType == NfcModes.MimeType)
						{
							var payload = record.GetPayload();
							// The payload is decoded as UTF-8 and split on '|', so "startstop|42"
							// gives action "startstop" and project "42".
							var payloadResult = new Java.Lang.String(payload, "UTF-8").ToString()!.Split('|');
							actionName = payloadResult[0];
							projectId = payloadResult[1];
						}
						else
						{
							var result = new MeltaRo.AuthResult(record.ToUri()?.ToString());
							var action = result["action"];
							var taskId = result["task"];
							// URI records without both values are skipped, and the loop moves on
							// to the next record.
							if (action == null || taskId == null)
							{
								continue;
							}
							actionName = action;
							projectId = taskId;
						}
						// Toggle codes compare against the running timer. If project 42 is
						// running, "startstop" with 42 gives Stop, but with 7 gives Start. Any
						// unknown name falls back to Start.
						var newState = actionName switch
						{
							"start" => WatchAction.Start,
							"pause" => WatchAction.Pause,
							"0" or "startstop" => DataManager.Current.IsWatchRunning && DataManager.CurrentTimerUnit.ProjectId.ToString() == projectId ? WatchAction.Stop : WatchAction.Start,
							"1" or "pauseresume" => DataManager.Current.IsWatchRunning && DataManager.CurrentTimerUnit.ProjectId.ToString() == projectId ? WatchAction.Resume : WatchAction.Start,
							"2" => WatchAction.Start,
							"3" or "stop" => WatchAction.Stop,
							"4" => WatchAction.Pause,
							_ => WatchAction.Start
						};
						RunOnUiThread(async () =>
						{
							// Only Start carries the project id; every other action passes null
							// arguments.
							var args = newState == WatchAction.Start
								 ? new Dictionary<string, string> { ["project"] = projectId }
								 : null;
							DataManager.Current.StartStopFromBackground(newState, args);
							if (!Settings.GoToDetails)
							{
								await SyncManager.Sync(showError: false, fromBackground: true);
							}
						});
						// Only the first record that reaches this point is applied.
						break;
					}
				});
			}
			// This runs immediately, while the background task may still be reading the tag.
			Finish();
		}
	}
}
