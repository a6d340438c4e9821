using Android.Content;
using Android.OS;
using Android.App;
using MeltaRo;
using System.Globalization;

namespace WorkingHours
{
   /// <summary>
   /// Receives an external request for work data and replies via explicit broadcast.
   /// </summary>
   [BroadcastReceiver(Exported = true)]
   [IntentFilter(["zenvafen.workinghours.REQUEST_WORKINGHOURS"])]
   sealed class DiariumReceiver : BroadcastReceiver
   {
      // Handles incoming requests for work data and sends the result to the caller.
      public override void OnReceive(Context context, Intent intent)
      {
         // Requests without a Date extra in yyyyMMdd format are ignored.
         if (!DateTime.TryParseExact(
            intent.GetStringExtra("Date"),
            "yyyyMMdd",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out DateTime date))
            return;

         // The database is read off the receiver thread, and the reply repeats the date in
         // invariant format.
         Task.Run(() =>
         {
            var data = new Bundle(1).WithString("Date", date.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            foreach (var item in DatabaseHelper.GetWorkUnitsForDiarium(date))
            {
               // Each item becomes a string extra keyed by Item1; a repeated key overwrites the
               // earlier value.
               data.PutString(item.Item1, item.Item2);
            }

            // The explicit package and IncludeStoppedPackages let the reply reach that app even
            // while it is stopped.
            Android.App.Application.Context.SendBroadcast(new Intent()
               .SetPackage("zenvafen.Diarium")
               .AddFlags(ActivityFlags.IncludeStoppedPackages)
               .PutExtras(data)
               .SetAction("zenvafen.Diarium.RECEIVE_WORKINGHOURS"));
         });
      }
   }
}
