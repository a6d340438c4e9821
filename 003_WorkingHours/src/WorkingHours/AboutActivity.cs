/*
 * Shows the about screen: the toolbar becomes the action bar with an up arrow, and an
 * AboutFragment fills the content container. Keyboard, orientation and screen-size changes are
 * handled without recreating the activity.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Google.Android.Material.AppBar;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Android.Runtime;

namespace WorkingHours
{
    [Activity(Label = "@string/About", ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard |
            Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class AboutActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_about);

            var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Replace leaves exactly one AboutFragment in the container after each OnCreate.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content, new AboutFragment()).CommitAllowingStateLoss();
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow acts like the back button, and the base handler still runs.
            if (item.ItemId == Android.Resource.Id.Home)
                OnBackPressed();
            return base.OnOptionsItemSelected(item);
        }
    }
}
