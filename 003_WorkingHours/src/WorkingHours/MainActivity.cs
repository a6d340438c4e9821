/*
 * Hosts the main screen: a drawer, a toolbar and one fragment container whose content is swapped
 * between the timeline, analytics, tags, tasks, export and pomodoro views. Every intent, whether
 * it launches the activity or arrives again through OnNewIntent, passes through Init. Init chooses
 * the fragment, can scroll the timeline to a date and can open the upgrade dialog. ShowFragment
 * and CheckToolbar keep the toolbar items, the title and the back callback in step with the shown
 * fragment and with ListManager's filter state. OnCreate runs startup work, licence checks, ad
 * loading and the notification-permission request, and the static IsStartup flag limits some of
 * this to the first creation in the process.
 */
namespace WorkingHours
{
    using Intent = Android.Content.Intent;
    using Fragment = AndroidX.Fragment.App.Fragment;
    using MeltaRo;
    using System;
    using AndroidX.AppCompat.Widget;
    using AndroidX.Core.Graphics;
    using Google.Android.Material.AppBar;
    using Android.Gms.Ads;
    using Android.App;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Activity;
    using AndroidX.DrawerLayout.Widget;
    using AndroidX.Fragment.App;
    using Google.Android.Material.Navigation;
    using Google.Android.Material.Snackbar;
    using AndroidX.AppCompat.App;
    using AndroidX.Core.Content.PM;
    using Tools = MeltaRo.Tools;

    /// <summary>
    /// Because of SingleTask launch mode, a later intent reaches the running instance through
    /// OnNewIntent instead of creating a new one. The listed configuration changes are handled in
    /// place, so a rotation does not recreate the activity; OnConfigurationChanged reloads the ad
    /// instead.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard)]
    [IntentFilter(new[] { "zenvafen.workinghours.gotodate" }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "workinghours", DataHost = "gumroad")]
    sealed class MainActivity : AppCompatActivity, IAdBannerActivity
    {
        // Returns whatever fragment sits in the single container, or null before the first
        // replacement has been applied.
        public Fragment CurrentFragment => SupportFragmentManager.FindFragmentById(Resource.Id.fragment);
        MaterialToolbar toolbar;
        FrameLayout adContainer;
        AdView adView;
        DrawerLayout drawerLayout;
        // Being static, this survives recreation of the activity within the process. OnCreate
        // clears it after its first run so that the startup-only work is not repeated.
        public static bool IsStartup = true;
        // When this is true, the next OnResume clears it and calls Recreate.
        public static bool ThemeChanged = false;
        NavigationView navigationView;
        AndroidX.Activity.Result.ActivityResultLauncher requestNotificationsPermission;
        // Back callback that is enabled only when back should be consumed here: on a non-timeline
        // fragment, back returns to the timeline, and while a filter is active, back clears it.
        // While disabled, back falls through to the default handling.
        MyOnBackPressedCallback backHandler;

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Runs the same routing as at launch for an intent delivered to the existing
            // single-task instance.
            Init(intent);
        }

        // ClearTop together with SingleTop brings an existing MainActivity to the front, removes
        // the activities above it and hands it the intent. The action string then selects a branch
        // in Init, such as pomodoro or forceReload.
        public static Intent GetIntent(Android.Content.Context context, string action = null) => new Intent(context, typeof(MainActivity)).SetFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.SingleTop).SetAction(action);

        // Builds a task stack that holds only the intent from GetIntent.
        public static Android.App.TaskStackBuilder GetStackBuilder(Android.Content.Context ctx, string action = null) => Android.App.TaskStackBuilder.Create(ctx).AddNextIntent(GetIntent(ctx, action));

        // The pomodoro action always shows the pomodoro view. Any other intent rebuilds the
        // timeline only when no fragment is shown yet, a reload is forced or a Date extra asks for
        // a specific day; otherwise the current fragment is kept.
        void Init(Intent intent)
        {
            DateTime date;
            switch (intent.Action)
            {
                case "pomodoro":
                    ShowFragment(new PomodoroFragment());
                    navigationView.SetCheckedItem(Resource.Id.pomodoro);
                    break;
                default:
                    var currentFragment = CurrentFragment;
                    if (currentFragment == null || intent.Action == "forceReload" || intent.HasExtra("Date"))
                    {
                        ShowFragment(new TimelineFragment());
                        navigationView.SetCheckedItem(Resource.Id.timeline);
                        if (intent.HasExtra("Date"))
                        {
                            // The Date extra must be an eight-digit year-month-day string, parsed
                            // with the invariant culture. Any other form makes ParseExact throw
                            // FormatException.
                            date = DateTime.ParseExact(intent.GetStringExtra("Date"), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                            // The fragment replacement is committed asynchronously, so the scroll
                            // is posted to the UI queue to run after the pending transaction, when
                            // CurrentFragment returns the new timeline.
                            navigationView.Post(() =>
                            {
                                (CurrentFragment as TimelineFragment)?.ScrollIntoView(date);
                            });
                        }
                        (SupportFragmentManager.FindFragmentByTag("filter") as FilterDialog)?.DismissAllowingStateLoss();
                    }
                    else
                    {
                        // The existing fragment is kept, and only its toolbar items, title and
                        // back handling are recomputed.
                        CheckToolbar(currentFragment);
                    }
                    break;
            }
            // Separately from the fragment routing above, the browsable deep link declared on the
            // class also opens the pro-version dialog.
            if (intent.DataString == "workinghours://gumroad")
            {
                ProVersionDialog.Show(true);
            }
        }

        // This is async void, so only the part before the first await runs synchronously: view
        // wiring, Init and the startup checks. Licence reloading, the pro checks, ads and geofence
        // registration resume later on the UI thread.
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            EdgeToEdge.Enable(this);
            SetContentView(Resource.Layout.activity_main);
            adContainer = FindViewById<FrameLayout>(Resource.Id.ad_container);
            adContainer.Click += (_, _) => MeltaRo.Tools.ShowMoreApps();
            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerlayout);
            navigationView = FindViewById<NavigationView>(Resource.Id.navigationview);
            navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;
            // Once the cross-promotion link has been used, its drawer entry is removed at every
            // creation. The click handler below removes it at once as well.
            if (Settings.CrossPromoLinkClicked)
            {
                navigationView.Menu.RemoveItem(Resource.Id.cross_platform_removed);
            }
            navigationView.Menu.FindItem(Resource.Id.upgrade).SetIconTintMode(Android.Graphics.PorterDuff.Mode.DstIn);
            toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.NavigationClick += (_, _) => drawerLayout.Open();
            toolbar.MenuItemClick += Toolbar_MenuItemClick;
            // Insets are applied only as horizontal padding. The navigation view takes only the
            // start-side inset, choosing right or left by layout direction so that it also fits
            // right-to-left layouts.
            MeltaRo.Tools.SetWindowInsetsListener(toolbar, (v, insets) =>
            {
                v.SetPadding(insets.Left, 0, insets.Right, 0);
                adContainer.SetPadding(insets.Left, 0, insets.Right, 0);
                navigationView.SetPaddingRelative(navigationView.LayoutDirection == LayoutDirection.Rtl ? insets.Right : insets.Left, 0, 0, 0);
            });
            // Runs only while backHandler is enabled (see CheckToolbar). On the timeline it leaves
            // filter mode; on any other fragment it returns to the timeline.
            OnBackPressedDispatcher.AddCallback(this, backHandler = new MyOnBackPressedCallback(() =>
            {
                if (CurrentFragment is TimelineFragment fragment)
                {
                    if (ListManager.FilterActive)
                    {
                        ExitFilterMode();
                    }
                }
                else
                {
                    navigationView.SetCheckedItem(Resource.Id.timeline);
                    ShowFragment(new TimelineFragment());
                }
            }));
            // Must follow the assignment of toolbar and backHandler, because Init reaches
            // CheckToolbar, which uses both.
            Init(Intent);
            // The launcher is registered here in OnCreate, before the activity starts, as the
            // Activity Result API requires. A denial shows the snackbar that points to the system
            // settings.
            requestNotificationsPermission = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.RequestPermission(), new RequestPermissionCallback(granted =>
            {
                if (!granted)
                {
                    ShowPermissionSnackBar();
                }
            }));
            if (IsStartup)
            {
                Helper.CheckWhatsNew(this);
                PeriodicTask.ScheduleJob();
                // Runs only on the very first launch (StartupCount of 1) and only on Android 13
                // (API 33) or later, where posting notifications needs a runtime permission.
                if (Settings.StartupCount == 1 && OperatingSystem.IsAndroidVersionAtLeast(33))
                {
                    RequestNotificationPermission();
                }
            }
            Helper.UpdatePlatformSpecifics();
            // The licence is reloaded before the checks below so that IsProVersion reflects the
            // refreshed state.
            await IapHelper.ReloadLicense(false);
            if (Settings.IsProVersion)
            {
                GoogleBillingHelper.CheckVoidedIap();
            }
            else if (IsStartup && Settings.StartupCount == 1)
            {
                // A user without the pro version sees the upgrade dialog once, on the first
                // startup.
                ProVersionDialog.Show(false);
            }
            IsStartup = false;
            CheckProVersionDisplay();
            // An ad is requested here only when TryResetProFeatures returns true, and TryLoadAd
            // itself skips pro users.
            if (App.TryResetProFeatures())
            {
                TryLoadAd();
            }
            await GeofenceHelper.RegisterGeofence(false);
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Orientation and size changes do not recreate the activity, so the ad is reloaded
            // here instead.
            TryLoadAd();
        }

        public void TryLoadAd()
        {
            if (IapHelper.IsProVersion == false)
            {
                // The loaded view is stored in adView so that OnPause, OnResume and OnDestroy can
                // pause, resume and destroy it.
                AdMob.LoadAd(this, adContainer, "ca-app-pub-0000000000000000/0000000000", a => adView = a);
            }
        }

        void ShowFragment(Fragment fragment)
        {
            // A request for the type already shown skips the transaction, which drops the new
            // instance and keeps the current fragment. The toolbar is refreshed in both cases.
            if (fragment.GetType() != CurrentFragment?.GetType())
            {
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment, fragment).CommitAllowingStateLoss();
            }
            CheckToolbar(fragment);
        }

        // Every fragment passed here must be one of the six listed types; any other type makes the
        // title switch throw ArgumentException.
        void CheckToolbar(Fragment fragment)
        {
            // Filtering applies to the timeline, analytics and export views, and the clear-filter
            // item appears only when a filter is also active.
            var supportsFilter = fragment is TimelineFragment or AnalyticsFragment or ExportFragment;
            toolbar.Menu.FindItem(Resource.Id.clear_filter).SetVisible(supportsFilter && ListManager.FilterActive);
            toolbar.Menu.FindItem(Resource.Id.filter).SetVisible(supportsFilter);
            toolbar.Menu.FindItem(Resource.Id.sort).SetVisible(fragment is TasksFragment or TagsFragment);
            toolbar.Menu.FindItem(Resource.Id.add).SetVisible(fragment is TimelineFragment);
            toolbar.SetTitle(fragment switch
            {
                AnalyticsFragment => Resource.String.analytics_title,
                ExportFragment => Resource.String.export_title,
                PomodoroFragment => Resource.String.pomodoro_clock,
                TagsFragment => Resource.String.tags_toolbar,
                TasksFragment => Resource.String.tasks_toolbar,
                TimelineFragment => Resource.String.timeline_title,
                _ => throw new ArgumentException("wrong fragment " + fragment),
            });
            // Back is intercepted everywhere except on an unfiltered timeline, where it falls
            // through to the default handling.
            backHandler.Enabled = fragment is not TimelineFragment || ListManager.FilterActive;
        }

        void Toolbar_MenuItemClick(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.add)
            {
                StartActivity(WorkUnitActivity.GetIntent(this));
            }
            else if (e.Item.ItemId == Resource.Id.filter)
            {
                // The first tap turns filtering on and applies it before the dialog opens; later
                // taps only reopen the dialog.
                if (!ListManager.FilterActive)
                {
                    ListManager.EnableFilter();
                    ListManager.ApplyFilters(true);
                    toolbar.Menu.FindItem(Resource.Id.clear_filter).SetVisible(true);
                    backHandler.Enabled = ListManager.FilterActive;
                }
                // The "filter" tag lets Init find this dialog and dismiss it when it switches to
                // the timeline.
                Tools.ShowAllowStateLoss(new FilterDialog(), SupportFragmentManager, "filter");
            }
            else if (e.Item.ItemId == Resource.Id.clear_filter)
            {
                ExitFilterMode();
                // If analytics is shown, it recomputes its data without the filter.
                this.RefreshAnalysis();
            }
            else if (e.Item.ItemId == Resource.Id.sort)
            {
                var toolbarSortItem = FindViewById(Resource.Id.sort);
                var menu = new AndroidX.AppCompat.Widget.PopupMenu(this, toolbarSortItem);
                foreach (var item in Helper.SortOptions)
                {
                    // Item ids are the SortType values, so the click handler can cast an id back
                    // to a SortType. The entry matching the current task or tag sorting is
                    // checked, and Custom is listed but disabled.
                    menu.Menu.Add(0, (int)item.Item1, 0, item.Item2).SetCheckable(true).SetChecked(item.Item1 == (CurrentFragment is TasksFragment ? DatabaseHelper.TaskSorting : DatabaseHelper.TagSorting)).SetEnabled(item.Item1 != SortType.Custom);
                }
                // CurrentFragment is read again when an item is clicked, and the list then shown
                // is sorted and scrolled to the top.
                menu.MenuItemClick += (_, ev) =>
                {
                    if (CurrentFragment is TasksFragment fragment)
                    {
                        DatabaseHelper.SortTasks((SortType?)ev.Item.ItemId);
                        fragment.ScrollToTop();
                    }
                    else if (CurrentFragment is TagsFragment tags)
                    {
                        DatabaseHelper.SortTags((SortType?)ev.Item.ItemId);
                        tags.ScrollToTop();
                    }
                };
                menu.Show();
            }
        }

        // Turns the filter off, re-applies the lists and hides clear-filter. On the timeline it
        // also disables the back handler, because there is no filter left to undo.
        void ExitFilterMode()
        {
            ListManager.DisableFilter();
            ListManager.ApplyFilters(true);
            toolbar.Menu.FindItem(Resource.Id.clear_filter).SetVisible(false);
            backHandler.Enabled = CurrentFragment is not TimelineFragment;
        }

        // This is async void because the sync item awaits SyncManager.Sync. The drawer is closed
        // first, whatever the item.
        async void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            drawerLayout.Close();
            if (e.MenuItem.ItemId == Resource.Id.settings)
            {
                StartActivity(new Intent(this, typeof(SettingsActivity)));
            }
            else if (e.MenuItem.ItemId == Resource.Id.faq)
            {
                App.LaunchFAQ();
            }
            else if (e.MenuItem.ItemId == Resource.Id.about)
            {
                StartActivity(new Intent(this, typeof(AboutActivity)));
            }
            else if (e.MenuItem.ItemId == Resource.Id.upgrade)
            {
                ProVersionDialog.Show(false);
            }
            else if (e.MenuItem.ItemId == Resource.Id.timeline)
            {
                ShowFragment(new TimelineFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.analytics)
            {
                ShowFragment(new AnalyticsFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.tags)
            {
                ShowFragment(new TagsFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.tasks)
            {
                ShowFragment(new TasksFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.export)
            {
                ShowFragment(new ExportFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.pomodoro)
            {
                ShowFragment(new PomodoroFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.sync)
            {
                if (Settings.SyncMode != SyncMode.Disabled)
                {
                    // The item stays disabled while the sync runs, so repeated taps cannot start
                    // overlapping syncs.
                    e.MenuItem.SetEnabled(false);
                    await SyncManager.Sync(true);
                    e.MenuItem.SetEnabled(true);
                }
                else
                {
                    // While sync is disabled, the item opens the settings screen with the action
                    // "sync".
                    StartActivity(new Intent(this, typeof(SettingsActivity)).SetAction("sync"));
                }
            }
            else if (e.MenuItem.ItemId == Resource.Id.cross_platform_removed)
            {
                // Removal of the item is posted so that the menu is not changed inside its own
                // selection callback.
                navigationView.Post(() =>
                {
                    navigationView.Menu.RemoveItem(Resource.Id.cross_platform_removed);
                });
                Helper.CrossPlatformLinkClicked();
            }
        }

        // Does nothing unless analytics is the current fragment.
        public void RefreshAnalysis() => (CurrentFragment as AnalyticsFragment)?.DateRangeChanged();

        protected override void OnDestroy()
        {
            // The ad view follows the activity's lifecycle: it is paused in OnPause, resumed in
            // OnResume and destroyed here.
            adView?.Destroy();
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (ThemeChanged)
            {
                ThemeChanged = false;
                // The flag is cleared before Recreate so that the OnResume of the recreated
                // instance does not recreate it again.
                Recreate();
            }
            // Runs on every resume, so a changed licence or trial state shows up in the drawer.
            CheckProVersionDisplay();
            adView?.Resume();
        }

        void CheckProVersionDisplay()
        {
            navigationView.Menu.FindItem(Resource.Id.upgrade).SetVisible(!Settings.IsProVersion);
            var proVersTxt = navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.license_details);
            // The remaining-trial text appears only for users who have neither the pro version nor
            // a subscription and who are still in the trial.
            proVersTxt.Visibility = MeltaRo.Tools.SetVisible(!Settings.IsProVersion && !IapHelper.HasSubscription && App.InTrialPhase);
            if (proVersTxt.Visibility == ViewStates.Visible)
            {
                proVersTxt.Text = App.GetTrialDaysRemainingText();
            }
            // When the pro version is now active and the container still has a minimum height, the
            // container is reset to zero height and the ad reference is dropped.
            if (IapHelper.IsProVersion == true && adContainer.MinimumHeight > 0)
            {
                AdMob.ResetAdContainer(adContainer, 0);
                adView = null;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            adView?.Pause();
        }

        public void RequestNotificationPermission()
        {
            // Below Android 13 there is no runtime prompt for this permission, so the snackbar
            // pointing to the settings is shown instead.
            if (!OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                ShowPermissionSnackBar();
                return;
            }
            requestNotificationsPermission.Launch(Android.Manifest.Permission.PostNotifications);
        }

        void ShowPermissionSnackBar()
        {
            // The pomodoro view gets its own warning text, and every other view gets the general
            // one.
            var txt = CurrentFragment is PomodoroFragment ? Resource.String.popup_warning_notifications_pomodoro : Resource.String.popup_warning_notifications_upcoming;
            Snackbar.Make(drawerLayout, txt, Snackbar.LengthLong).SetAction(Resource.String.settings, _ =>
            {
                AppInfo.ShowSettingsUI();
            }).SetTextMaxLines(5).Show();
        }
    }
}
