/*
 * Builds the database settings screen: choosing a sync mode, running a sync on demand, clearing
 * the cached login, and importing, exporting or resetting the database. A sync mode change is
 * written to Settings at once, then either runs a forced sync or, when the app is not pro, shows
 * the pro prompt and falls back to Disabled. Import asks for confirmation, then opens a content
 * picker whose callback streams the chosen file into ImportDatabase. Export either saves through a
 * second launcher or shares the compressed data. TrySetCloudUser refreshes the sync-now and
 * reset-login entries after each such change.
 */
using Android.Content;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.App;
using AndroidX.Preference;
using Google.Android.Material.Dialog;
using MeltaRo;
using static WorkingHours.Helper;

namespace WorkingHours;

/// <summary>
/// Both launchers are registered while the preferences are created, before the fragment starts, as
/// AndroidX requires for activity-result registration.
/// </summary>
internal sealed class DatabaseSettingsFragment : BaseSettingsFragment
{
    private AndroidX.Activity.Result.ActivityResultLauncher pickFileLauncher;
    private AndroidX.Activity.Result.ActivityResultLauncher createFileLauncher;
    private AndroidX.Preference.Preference syncNowPref;
    private AndroidX.Preference.Preference resetLoginPref;
    private ListPreference syncPref;

    public override void OnCreatePreferences(Bundle savedInstanceState, string? rootKey)
    {
        AddPreferencesFromResource(Resource.Xml.preference_database);

        syncPref = FindPreference("pref_sync_mode") as ListPreference;
        // Relies on each SyncMode numeric value matching its entry's position in the list.
        syncPref.SetValueIndex((int)Settings.SyncMode);
        syncPref.PreferenceChange += async (_, e) =>
        {
            // Clearing the user first keeps the reset-login summary empty until a user is set
            // again.
            Settings.CloudUser = null;
            // The list entry values must be the SyncMode numbers as strings; any other value makes
            // int.Parse throw.
            Settings.SyncMode = (SyncMode)int.Parse((string)e.NewValue);
            TrySetCloudUser();

            if (Settings.SyncMode == SyncMode.Disabled)
                return;

            // Only an explicit false takes the else branch.
            if (IapHelper.IsProVersion != false)
            {
                // Disabling the list blocks a second mode change while the forced sync runs.
                syncPref.Enabled = false;

                await SyncManager.Sync(forceSync: true);

                // Re-selects the entry from Settings.SyncMode after the sync, so the list matches
                // whatever the setting holds then.
                syncPref!.SetValueIndex((int)Settings.SyncMode);
                syncPref.Enabled = true;
            }
            else
            {
                IapHelper.ShowProFeaturePrompt(showAd: false);
                Settings.SyncMode = SyncMode.Disabled;
                // Rejects the list change. No await runs on this path, so the flag is set before
                // the handler returns.
                e.Handled = false;
            }

            TrySetCloudUser();
        };

        pickFileLauncher = RegisterForActivityResult(
                    new ActivityResultContracts.GetContent(),
                    new ContentResultCallback(async uri =>
                    {
                        // The stream is disposed once the import finishes or throws.
                        using (var inputStream = await IOUtil.GetStream(uri))
                            await ImportDatabase(inputStream);

                    }, Resource.String.err_db_import));

        FindPreference("pref_import_database").PreferenceClick += (_, _) =>
        {
            ConfirmImport(() =>
            {
                Tools.PickFile(pickFileLauncher, "*/*");
            });
        };

        createFileLauncher = RegisterForActivityResult(
            new ActivityResultContracts.StartActivityForResult(),
            new ActivityResultCallback(result =>
            {
                // The database is compressed only inside this callback, after a target has been
                // chosen, and the toast is shown through the success callback.
                IOUtil.WriteToUrl(result, () =>
                {
                    return DatabaseHelper.GetCompressedDatabaseData();
                }, () =>
                {
                    Tools.ShowToast(Resource.String.msg_db_export_ok);
                });
            }));

        FindPreference("pref_export_database").PreferenceClick += (_, _) =>
        {
            new MaterialAlertDialogBuilder(Activity!)
                .SetTitle(Resource.String.export_file)
                .SetNegativeButton(Resource.String.no)!
                .SetItems([Localized.L(Resource.String.local_export), Localized.L(Resource.String.wt_csv_choice2_cloud_sync)], (_, e) =>
                {
                    // Index 0 is the local export item; the other item shares the same compressed
                    // data.
                    if (e.Which == 0)
                    {
                        Tools.SaveFile(createFileLauncher, "WorkingHours.wh");
                    }
                    else
                    {
                        Tools.ShareFile(DatabaseHelper.GetCompressedDatabaseData(), "WorkingHours.wh");
                    }
                })!
                .Show();
        };

        FindPreference("pref_reset_database").PreferenceClick += (_, _) =>
        {
            ShowResetDatabasePrompt();
        };

        syncNowPref = FindPreference("pref_syncNow");
        syncNowPref.PreferenceClick += async (_, _) =>
        {
            // The entry stays disabled until the awaited sync returns, so taps cannot start
            // overlapping syncs.
            syncNowPref.Enabled = false;

            await SyncManager.Sync(forceSync: true);

            syncNowPref.Enabled = true;
        };

        resetLoginPref = FindPreference("pref_resetLogin");
        resetLoginPref.PreferenceClick += (_, _) =>
        {
            SyncManager.ClearCachedAuthToken();
            Tools.ShowToast(Resource.String.login_reset_ok);
            // Only the displayed list entry is set to Disabled here.
            syncPref.SetValueIndex((int)SyncMode.Disabled);
            TrySetCloudUser();
        };

        TrySetCloudUser();
    }

    /// <summary>
    /// Shows sync-now only while sync is enabled, and shows reset-login only when SyncManager
    /// reports a token that can be cleared.
    /// </summary>
    private void TrySetCloudUser()
    {
        syncNowPref.Visible = Settings.SyncMode != SyncMode.Disabled;
        resetLoginPref.Visible = SyncManager.CanClearCachedAuthToken();

        // For example, with sync enabled and CloudUser "ana", the summary becomes the formatted
        // username string; with sync disabled it is empty.
        var syncLogin = Settings.SyncMode != SyncMode.Disabled && Settings.CloudUser != null;
        resetLoginPref.Summary = syncLogin ? string.Format(Localized.L(Resource.String.login_summary_username), Settings.CloudUser) : "";
    }
}
