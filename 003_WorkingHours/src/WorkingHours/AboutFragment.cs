/*
 * Fills the about screen from a preference XML and wires each entry to its action. These are the
 * changelog hint with the version, the feedback dialog, a review, sharing by mail, and more apps.
 */
using Android.OS;
using Android.Widget;
using AndroidX.Preference;
using MeltaRo;

namespace WorkingHours
{
    public class AboutFragment : PreferenceFragmentCompat
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.fragment_about_preferences);
            // Counts taps on the title while this fragment lives. Only the 20th tap enables dad
            // mode and shows the toast; later taps pass 20 and do nothing.
            int i = 0;

            FindPreference("about_title").Summary = App.GetString(Resource.String.TapForChangelog) + " " + Tools.AppVersion;
            FindPreference("about_title").PreferenceClick += (s, e) =>
            {
                i++;
                if (i == 20)
                {
                    Tools.ShowToast("Dad-Modus aktiviert :)", ToastLength.Short);
                    Settings.DadModeActive = true;
                }
            };
            FindPreference("about_sendmail").PreferenceClick += (s, e) => Tools.ShowAllowStateLoss(new SendMailPromptDialog(), ChildFragmentManager, "sendmail");
            FindPreference("about_rate").PreferenceClick += (s, e) => Tools.OpenReviewView();
            // The share text ends with a store link built from this app's package name.
            FindPreference("about_share").PreferenceClick += (s, e) => Tools.SendMail(App.GetString(Resource.String.send_download), "\nhttps://play.google.com/store/apps/details?id=" + Activity.PackageName);
            FindPreference("about_moreapps").PreferenceClick += (s, e) => Tools.ShowMoreApps();
        }
    }
}
