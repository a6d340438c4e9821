/*
 * Shows the current focus session: a progress ring and remaining time for the current pomodoro, a
 * grid of all pomodoros, and start/stop and continue buttons. OnCreateView subscribes to the
 * session from FocusSessionManager.Current, its Pomodoros collection and its current item, and
 * OnDestroyView removes all three. A session property change moves the item subscription to the
 * new current pomodoro, rebuilds the grid adapter and refreshes the buttons. An item change only
 * updates the ring and text. The main stack is laid out horizontally in landscape and vertically
 * otherwise.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.ProgressIndicator;
using MeltaRo;
using System.Collections.Specialized;
using System.ComponentModel;
using static WorkingHours.Helper;

namespace WorkingHours;

internal sealed class PomodoroFragment : Fragment
{
    private FloatingActionButton controlBtn;
    private CircularProgressIndicator pomodoroProgress;
    private PomodoroItem currentPomodoro;
    private TextView pomodoroProgressText;
    private RecyclerView segmentList;
    private Button continueBtn;
    private ImageView currentItemIcon;
    private LinearLayout mainStack;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var root = inflater.Inflate(Resource.Layout.fragment_pomodoro, container, false);

        root.SetWindowInsetsListener((v, insets) =>
        {
            // The top inset is ignored; only the sides and bottom get padding.
            v.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);
        });

        segmentList = root.FindViewById<RecyclerView>(Resource.Id.segmentList);
        // Lays the segments out four per row.
        segmentList.SetLayoutManager(new WrappingRowLayoutManager(columns: 4, autoFillLast: true));

        mainStack = root.FindViewById<LinearLayout>(Resource.Id.mainstack);
        mainStack.Orientation = Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape
            ? global::Android.Widget.Orientation.Horizontal : global::Android.Widget.Orientation.Vertical;

        currentItemIcon = root.FindViewById<ImageView>(Resource.Id.currentItemIcon);

        continueBtn = root.FindViewById<Button>(Resource.Id.continueBtn);
        continueBtn.Click += (_, _) =>
        {
            FocusSessionManager.Current.ContinueTimer();
        };

        pomodoroProgressText = root.FindViewById<TextView>(Resource.Id.pomodoroProgressText);
        pomodoroProgress = root.FindViewById<CircularProgressIndicator>(Resource.Id.pomodoroProgress);
        controlBtn = root.FindViewById<FloatingActionButton>(Resource.Id.controlBtn);
        controlBtn.Click += (_, _) =>
        {
            // The same button stops an active session or starts a new one.
            if (FocusSessionManager.Current.IsActive)
            {
                FocusSessionManager.Current.Stop();
            }
            else
            {
                // Only an explicit false shows the pro prompt.
                if (IapHelper.IsProVersion == false)
                    IapHelper.ShowProFeaturePrompt(showAd: false);
                else
                {
                    // With timer sync on, the session is not started here; the task selection
                    // anchored on this button is shown instead.
                    if (Settings.PomodoroSyncWithTimer)
                        Helper.ShowTaskSelection(controlBtn);
                    else
                        FocusSessionManager.Current.Start();
                }
            }
        };

        var settingsBtn = root.FindViewById<Button>(Resource.Id.pomodoroSettingsBtn);
        var helpBtn = root.FindViewById<Button>(Resource.Id.pomodoroHelpBtn);

        settingsBtn.Click += (_, _) =>
        {
            new PomodoroSettingsFragment().Show(ChildFragmentManager, "timespan");
        };

        helpBtn.Click += (_, _) =>
        {
            Tools.LaunchUri("https://wikipedia.org/wiki/Pomodoro_Technique");
        };

        FocusSessionManager.Current.PropertyChanged += Current_PropertyChanged;
        FocusSessionManager.Current.Pomodoros.CollectionChanged += Pomodoros_CollectionChanged;

        // The first subscription is made here because Current_PropertyChanged unsubscribes from
        // currentPomodoro before replacing it, so the field must already be set.
        currentPomodoro = FocusSessionManager.Current.CurrentPomodoro;
        currentPomodoro.PropertyChanged += CurrentPomodoro_PropertyChanged;

        // Both handlers ignore their arguments, so calling them with nulls draws the initial
        // state.
        Current_PropertyChanged(null, null);
        CurrentPomodoro_PropertyChanged(null, null);

        return root;
    }

    public override void OnConfigurationChanged(Configuration newConfig)
    {
        base.OnConfigurationChanged(newConfig);

        // Runs only when the activity handles configuration changes itself instead of being
        // recreated.
        mainStack.Orientation = newConfig.Orientation == global::Android.Content.Res.Orientation.Landscape
            ? global::Android.Widget.Orientation.Horizontal : global::Android.Widget.Orientation.Vertical;
    }

    private void CurrentPomodoro_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // For example, a 1500-second pomodoro with 300 seconds of progress fills a fifth of the
        // ring.
        pomodoroProgress.Max = currentPomodoro.DurationSeconds;
        pomodoroProgress.Progress = currentPomodoro.RelativeProgressSeconds;

        pomodoroProgressText.Text = currentPomodoro.RemainingDurationString;
    }

    /// <summary>
    /// The session is reached through a static property, so its handler references must be removed
    /// or they would keep updating the destroyed views.
    /// </summary>
    public override void OnDestroyView()
    {
        FocusSessionManager.Current.Pomodoros.CollectionChanged -= Pomodoros_CollectionChanged;
        FocusSessionManager.Current.PropertyChanged -= Current_PropertyChanged;
        currentPomodoro.PropertyChanged -= CurrentPomodoro_PropertyChanged;
        // Detaching the adapter releases its link to the session's pomodoro collection.
        segmentList.SetAdapter(null);

        base.OnDestroyView();
    }

    public override void OnResume()
    {
        // Forces a full refresh through Current_PropertyChanged when the fragment returns to the
        // foreground.
        FocusSessionManager.Current.RaisePropertyChanged("");
        base.OnResume();
    }

    private void Current_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
    {
        var session = FocusSessionManager.Current;
        // Moves the item subscription to the session's current pomodoro, so the ring follows it
        // after the session switches items.
        currentPomodoro.PropertyChanged -= CurrentPomodoro_PropertyChanged;
        currentPomodoro = session.CurrentPomodoro;
        currentPomodoro.PropertyChanged += CurrentPomodoro_PropertyChanged;

        CurrentPomodoro_PropertyChanged(null, null);

        // A new adapter is built on every session property change, not only on collection changes.
        segmentList.SetAdapter(new PomodoroSegmentAdapter(FocusSessionManager.Current.Pomodoros));

        // Resource 0 clears the icon when no break is active.
        currentItemIcon.SetImageResource(session.BreakActive ? Resource.Drawable.mug_hot : 0);
        controlBtn.SetImageResource(session.IsActive ? Resource.Drawable.stop : Resource.Drawable.play);
        continueBtn.Visibility = session.AwaitingUserInteraction.SetVisible();
        continueBtn.Text = session.ContinueText;
    }

    private void Pomodoros_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Collection changes update the existing adapter item by item, without rebuilding it.
        e.HandleCollectionChange(segmentList);
    }
}
