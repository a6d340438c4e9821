/*
 * Launcher with the splash theme that also answers the gotodate action. It hands its intent extras
 * on to MainActivity and closes without animation, and NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Fragment.App;

namespace WorkingHours
{
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    [IntentFilter(new[] { "zenvafen.workinghours.gotodate" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class SplashActivity : FragmentActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A plain relaunch while the app's task is already running has no extras, so it just
            // closes. Finishing in OnCreate skips OnResume, so no second MainActivity starts.
            if (!IsTaskRoot)
            {
                if (Intent.Extras == null || Intent.Extras.Size() == 0)
                {
                    Finish();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            System.Threading.Tasks.Task.Run(() =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)).AddFlags(ActivityFlags.NoAnimation).PutExtras(Intent));
                Finish();
                OverridePendingTransition(0, 0);
            });
        }
    }
}
