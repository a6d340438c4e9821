/*
 * Writes an NFC tag that encodes an action and a project, both chosen from dropdowns that keep the
 * selected index in their Tag properties. While the screen is in the foreground, NFC dispatch
 * sends any discovered tag back to this activity. OnNewIntent checks the tag, writes an NDEF
 * message with an app-specific MIME record and a URI record, then closes the screen on success.
 */
namespace WorkingHours
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Nfc;
    using Android.Nfc.Tech;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.AppCompat.App;
    using AndroidX.AppCompat.Widget;
    using AndroidX.Core.Content;
    using AndroidX.Core.Content.PM;
    using AndroidX.Core.Graphics;
    using Google.Android.Material.AppBar;
    using Google.Android.Material.ProgressIndicator;
    using Google.Android.Material.TextField;
    using MeltaRo;
    using WorkingHours;

    /// <summary>
    /// Because of SingleTask, the foreground-dispatch intent reaches this same instance through
    /// OnNewIntent instead of starting a new one.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard)]
    sealed class NfcActivity : AppCompatActivity
    {
        /// <summary>
        /// The order of this list matters, because the index written to the tag is a position in
        /// it. The labels are localized once, when the class is first used.
        /// </summary>
        static readonly List<KeyValuePair<string, string>> nfcOptions = new(5)
        {
            new("startstop", MeltaRo.Localized.L(Resource.String.startstop_tag)),
            new("pauseresume", MeltaRo.Localized.L(Resource.String.pauseresume_tag)),
            new("start", MeltaRo.Localized.L(Resource.String.start_new_task)),
            new("stop", MeltaRo.Localized.L(Resource.String.stop_current_task)),
            new("pause", MeltaRo.Localized.L(Resource.String.pause_current_task))
        };
        NfcAdapter nfcAdapter;
        /// <summary>
        /// Snapshot of the visible projects taken when the activity is constructed; the project
        /// selector's Tag stores a position in this list.
        /// </summary>
        List<Project> projects = DatabaseHelper.VisibleProjects.ToList();
        MaterialAutoCompleteTextView typeBox;
        MaterialAutoCompleteTextView projectSelector;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            EdgeToEdge.Enable(this);
            SetContentView(Resource.Layout.activity_nfc);
            var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.NavigationClick += (_, _) => OnBackPressedDispatcher.OnBackPressed();
            MeltaRo.Tools.SetWindowInsetsListener(FindViewById(Resource.Id.parent_layout), (v, insets) =>
            {
                toolbar.SetPadding(insets.Left, 0, insets.Right, 0);
                v.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);
            });
            var projectSelectorWrapper = FindViewById<TextInputLayout>(Resource.Id.project_selector_wrapper);
            projectSelector = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.project_selector);
            projectSelector.Adapter = new ProjectSpinnerAdapter(projectSelector, Resource.Layout.spinner_item, projects);
            // The selector starts on the default project, and that project's position seeds the
            // Tag read when writing.
            var lastIndex = projects.IndexOf(DatabaseHelper.GetDefaultProject());
            projectSelector.Tag = lastIndex;
            projectSelector.SetText(projects[lastIndex].Name, false);
            projectSelectorWrapper.SetStartIconTintList(ColorHelper.ToColorStateList(projects[lastIndex].PlatformColor));
            projectSelector.ItemClick += (_, e) =>
            {
                projectSelector.Tag = e.Position;
                projectSelectorWrapper.SetStartIconTintList(ColorHelper.ToColorStateList(projects[e.Position].PlatformColor));
            };
            typeBox = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.type_selector);
            typeBox.SetText(nfcOptions[0].Value, false);
            typeBox.Tag = 0;
            typeBox.SetSimpleItems(nfcOptions.Select(x => x.Value).ToArray());
            typeBox.ItemClick += (_, e) =>
            {
                // The project choice stays visible only for positions 0 and 2 and is hidden for
                // the other actions.
                projectSelectorWrapper.Visibility = MeltaRo.Tools.SetVisible(e.Position is 0 or 2);
                typeBox.Tag = e.Position;
            };
            nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            // A missing or disabled adapter hides the progress bar and shows the disabled notice
            // instead of the scan prompt.
            if (nfcAdapter?.IsEnabled == true)
            {
                FindViewById<TextView>(Resource.Id.scan_text).Visibility = ViewStates.Visible;
            }
            else
            {
                FindViewById<LinearProgressIndicator>(Resource.Id.nfc_progress).Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.nfc_disabled).Visibility = ViewStates.Visible;
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // An intent without a tag extra is ignored, and the tag must support NDEF and be
            // writable before anything is written.
            var tag = MeltaRo.Tools.GetParcelableExtraCompat<Android.Nfc.Tag>(intent, NfcAdapter.ExtraTag);
            if (tag == null)
            {
                return;
            }
            var ndef = Ndef.Get(tag);
            if (ndef == null)
            {
                MeltaRo.Tools.ShowToast("NFC tag is not NDEF formatted");
                return;
            }
            if (!ndef.IsWritable)
            {
                MeltaRo.Tools.ShowToast("Tag is read-only");
                return;
            }
            try
            {
                int taskId = projects[(int)projectSelector.Tag].ProjectId;
                var selectorIndex = (int)typeBox.Tag;
                // The payload is the action index and the project id joined by a bar; for example,
                // index 2 with project 15 gives the UTF-8 text 2|15.
                var payload = Encoding.UTF8.GetBytes(selectorIndex.ToString() + '|' + taskId.ToString());
                ndef.Connect();
                // Writes two records: the MIME record that carries the payload, and a URI record
                // that holds the same project id and the key of the chosen action.
                ndef.WriteNdefMessage(new(
                [
                    new(NdefRecord.TnfMimeMedia, Encoding.UTF8.GetBytes(NfcModes.MimeType), [], payload),
                    NdefRecord.CreateUri($"https://workinghours.example/nfc?task={taskId}&action={nfcOptions[selectorIndex].Key}")
                ]));
                MeltaRo.Tools.ShowToast(Resource.String.nfc_write_success);
                OnBackPressedDispatcher.OnBackPressed();
                ndef.Close();
            }
            catch (Exception)
            {
                // Any failure while connecting or writing closes the connection and shows a
                // generic error toast.
                ndef.Close();
                MeltaRo.Tools.ShowToast("Error while writing tag");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (nfcAdapter == null)
            {
                return;
            }
            // Android 12 (API 31) and later require an explicit mutability flag. Mutable lets the
            // system add the tag extras to this intent.
            var pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(NfcActivity)), OperatingSystem.IsAndroidVersionAtLeast(31) ? PendingIntentFlags.Mutable : 0);
            // Only the tag-discovered action is dispatched, with no tech-list filter, and dispatch
            // is active only between OnResume and OnPause.
            nfcAdapter.EnableForegroundDispatch(this, pendingIntent, [new(NfcAdapter.ActionTagDiscovered)], null);
        }

        protected override void OnPause()
        {
            base.OnPause();
            try
            {
                // Any exception thrown while disabling dispatch is ignored.
                nfcAdapter?.DisableForegroundDispatch(this);
            }
            catch { }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            nfcAdapter?.Dispose();
            nfcAdapter = null;
        }
    }
}
