/*
 * Shows the settings screen as tabbed preference pages in a ViewPager2 linked to a TabLayout. The
 * activity acts as the tab strategy that sets tab icons, and the toolbar title follows the
 * selected tab. From creation to destruction it listens for shared-preference changes: it clears
 * each changed key from a settings cache and recreates itself when the accent colour changes. A
 * permission launcher registered at creation requests notification access, and a denial shows a
 * snackbar linking to app settings. A successful location-settings result is forwarded to the
 * timer settings page to enable geofencing.
 */
namespace WorkingHours
{
	/// <summary>
	/// These configuration changes are handled without Android recreating the activity.
	/// </summary>
	[Android.App.Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	internal sealed class SettingsActivity : AndroidX.AppCompat.App.AppCompatActivity, Android.Content.ISharedPreferencesOnSharedPreferenceChangeListener, Google.Android.Material.Tabs.TabLayoutMediator.ITabConfigurationStrategy
	{
		AndroidX.Activity.Result.ActivityResultLauncher? requestNotificationsPermission;

		protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			EdgeToEdge.Enable(this);
			SetContentView(Resource.Layout.activity_settings);

			var toolbar = FindViewById<Google.Android.Material.AppBar.MaterialToolbar>(Resource.Id.toolbar)!;
			toolbar.NavigationClick += (_, _) => OnBackPressedDispatcher.OnBackPressed();
			// The toolbar takes only horizontal insets; its top padding stays zero.
			MeltaRo.Tools.SetWindowInsetsListener(toolbar, (View v, AndroidX.Core.Graphics.Insets insets) =>
			{
				v.SetPadding(insets.Left, 0, insets.Right, 0);
			});

			var viewPager = FindViewById<AndroidX.ViewPager2.Widget.ViewPager2>(Resource.Id.viewPager)!;
			viewPager.Adapter = new SettingsPagerAdapter(this);

			var tabs = FindViewById<Google.Android.Material.Tabs.TabLayout>(Resource.Id.tabs)!;
			new Google.Android.Material.Tabs.TabLayoutMediator(tabs, viewPager, this).Attach();

			tabs.TabSelected += (_, e) => toolbar.SetTitle(SettingsPagerAdapter.TabTitles[e.Tab!.Position]);
			// The title for the tab selected at creation is set here directly, because the handler
			// above only reacts to later selections.
			toolbar.SetTitle(SettingsPagerAdapter.TabTitles[tabs.SelectedTabPosition]);

			AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(this).RegisterOnSharedPreferenceChangeListener(this);

			// A "sync" intent opens the third tab. The action is cleared so that a Recreate, which
			// reuses this intent, does not jump back to that tab.
			if (Intent!.Action == "sync")
			{
				Intent.SetAction(null);
				tabs.GetTabAt(2)!.Select();
			}

			// AndroidX requires result launchers to be registered during creation, before the
			// activity starts.
			requestNotificationsPermission = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.RequestPermission(), new MeltaRo.RequestPermissionCallback(granted =>
			{
				if (!granted)
				{
					ShowPermissionSnackBar();
				}
			}));
		}

		public void OnConfigureTab(Google.Android.Material.Tabs.TabLayout.Tab tab, int position)
		{
			tab.SetIcon(SettingsPagerAdapter.TabIcons[position]);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// This pairs with the listener registration in OnCreate.
			AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(this).UnregisterOnSharedPreferenceChangeListener(this);
		}

		protected override async void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent? data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Only LOCATION_SETTINGS with an Ok result continues into geofencing; "f1" is the tag
			// ViewPager2 gives the fragment at position 1, which must be TimerSettingsFragment.
			if (requestCode == Helper.LOCATION_SETTINGS && resultCode == Android.App.Result.Ok)
			{
				if (SupportFragmentManager.FindFragmentByTag("f1") is TimerSettingsFragment settings)
				{
					await settings.EnableGeofencing();
				}
			}
		}

		public void RequestNotificationPermission()
		{
			// Below Android 13 there is no runtime notification permission to request, so the
			// snackbar is shown directly.
			if (!OperatingSystem.IsAndroidVersionAtLeast(33))
			{
				ShowPermissionSnackBar();
				return;
			}
			requestNotificationsPermission!.Launch(Android.Manifest.Permission.PostNotifications);
		}

		void ShowPermissionSnackBar()
		{
			Google.Android.Material.Snackbar.Snackbar.Make(FindViewById(Android.Resource.Id.Content)!, Resource.String.settings_missing_permission, Google.Android.Material.Snackbar.BaseTransientBottomBar.LengthLong)!
				.SetAction(Resource.String.settings, (v) => MeltaRo.AppInfo.ShowSettingsUI(null))!
				.SetTextMaxLines(5)!
				.Show();
		}

		public void OnSharedPreferenceChanged(Android.Content.ISharedPreferences? sharedPreferences, string? key)
		{
			// Every changed key is dropped from the cache. Only accentColor also forces the
			// activity to be rebuilt.
			MeltaRo.SettingsHelper.RemoveFromCache(key);
			if (key == "accentColor")
			{
				Recreate();
			}
		}
	}
	/// <summary>
	/// Base class for preference pages. It pads the list by the left, right and bottom insets.
	/// </summary>
	abstract class BaseSettingsFragment : AndroidX.Preference.PreferenceFragmentCompat
	{
		public override void OnViewCreated(View view, Android.OS.Bundle? savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState!);
			MeltaRo.Tools.SetWindowInsetsListener(ListView, (View v, AndroidX.Core.Graphics.Insets insets) =>
			{
				v.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);
			});
		}
	}
}
