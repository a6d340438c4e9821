using Android.Content;
using Android.App;
using Android.Widget;
using MeltaRo;

namespace WorkingHours;

/// <summary>
/// Handles notification actions to start, pause, or show the running timer.
/// </summary>
[BroadcastReceiver(Exported = false)]
sealed class NotificationTimerReceiver : BroadcastReceiver
{
   public const string PROJECT_ID = "projectId";

   /// <summary>
   /// Creates a pending broadcast intent for the specified notification action.
   /// </summary>
   /// <param name="ctx">Context used to build the intent.</param>
   /// <param name="action">Notification action ("start", "pause", or other).</param>
   public static PendingIntent GetPendingIntent(Context ctx, string action)
   {
      // Pause uses request code 0 and start uses 1; every other action shares 2 and differs only
      // by its action string.
      int id = 2;
      if (action == "pause")
         id = 0;
      else if (action == "start")
         id = 1;

      var intent = new Intent(ctx, typeof(NotificationTimerReceiver)).SetAction(action);
      // The intent carries no extras here, so HandleInteraction gets no project ID from these
      // pending intents.
      return PendingIntent.GetBroadcast(ctx, id, intent, PendingIntentFlags.Immutable)!;
   }

   /// <summary>
   /// Handles notification action Intents for work/pause/show actions.
   /// </summary>
   /// <param name="context">Broadcast context.</param>
   /// <param name="intent">Incoming action Intent.</param>
   public override void OnReceive(Context? context, Intent? intent)
   {
      _ = Task.Run(async () =>
      {
         // The license is reloaded first so the pro check uses the current purchase state.
         await IapHelper.ReloadLicense(false);
         HandleInteraction(context, intent);
      });
   }

   public static void HandleInteraction(Context? context, Intent? intent)
   {
      var action = intent?.Action;
      if (action == null) return;

      if (IapHelper.IsProVersion is false)
      {
         Tools.RunOnUiThread(() => Tools.ShowToast(Resource.String.proRequired, ToastLength.Short));
         return;
      }

      // With no running unit, "show" falls through and goes to StartStopFromBackground like any
      // other action.
      if (action == "show")
      {
         // open the running unit's details on top of the main page
         var unit = DataManager.CurrentTimerUnit;
         if (unit != null)
         {
            var taskStackBuilder = MainActivity.GetStackBuilder(context, null);
            taskStackBuilder.AddNextIntent(WorkUnitActivity.GetIntent(context, unit.WorkUnitId));
            taskStackBuilder.StartActivities();
            return;
         }
      }

      Dictionary<string, string> parameters = new Dictionary<string, string>();
      // A project is passed only when the extra is present; GetIntExtra yields -1 if it cannot be
      // read as an int.
      if (intent!.HasExtra(PROJECT_ID))
      {
         parameters["project"] = intent.GetIntExtra(PROJECT_ID, -1).ToString();
      }

      // The timer is changed on the UI thread.
      Tools.RunOnUiThread(async () =>
      {
         DataManager.Current.StartStopFromBackground(action, parameters);

         if (Settings.GoToDetails is false)
         {
            // make sure duration in details is updated soon
            await SyncManager.Sync(false, true);
         }
      });
   }
}
