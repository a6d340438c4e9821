/*
 * A bottom sheet for editing the pomodoro settings: focus length, break length, session count,
 * auto-start, sound and sync with the timer. OnCreateDialog loads the current Settings values into
 * the sliders and switches. It enables them only while FocusSessionManager.Current.IsStopped. Each
 * slider change goes through OnValueChange, which rewrites the label for that slider. Nothing is
 * written back while the sheet is open. Values reach Settings only in OnCancel, and only when no
 * session is active, after which FocusSessionManager.Current.Init() runs with the values just
 * saved.
 */
using System;
using AndroidX.AppCompat.App;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.MaterialSwitch;
using Google.Android.Material.Slider;
using Google.Android.Material.TextField;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using MeltaRo;

using static MeltaRo.Tools;
using static MeltaRo.Localized;
using AndroidX.Fragment.App;

namespace WorkingHours
{
    sealed class PomodoroSettingsFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// Each label shows the current value of one slider: label1 the focus length, label2 the
        /// break length, label3 the session count.
        /// </summary>
        TextView label1, label2, label3;
        Slider pomodoro_duration_slider, break_duration_slider, pomodoro_count_slider;
        MaterialSwitch autoStartSwitch, soundSwitch, syncWithTimerSwitch;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new BottomSheetDialog(Context);
            dialog.SetContentView(Resource.Layout.pomodoro_options);
            // The sheet opens fully expanded, and skipping the collapsed state means a drag down
            // hides it instead of leaving it half open.
            dialog.Behavior.State = BottomSheetBehavior.StateExpanded;
            dialog.Behavior.SkipCollapsed = true;

            var contentScroller = dialog.FindViewById(Resource.Id.scroll_view);
            var scrimView = dialog.FindViewById(Resource.Id.touch_outside);
            // The top and side insets go on the scrim, and the bottom inset goes on the scroller,
            // so the last controls stay above the system navigation bar.
            ViewCompat.SetOnApplyWindowInsetsListener(scrimView,
                new WindowInsetsListener((v, insets) =>
                {
                    v.SetPadding(insets.Left, insets.Top, insets.Right, 0);
                    contentScroller.SetPadding(0, 0, 0, insets.Bottom);
                }, true));

            pomodoro_duration_slider = dialog.FindViewById<Slider>(Resource.Id.pomodoro_duration_slider);
            break_duration_slider = dialog.FindViewById<Slider>(Resource.Id.break_duration_slider);
            pomodoro_count_slider = dialog.FindViewById<Slider>(Resource.Id.pomodoro_count_slider);
            autoStartSwitch = dialog.FindViewById<MaterialSwitch>(Resource.Id.autostart_switch);
            soundSwitch = dialog.FindViewById<MaterialSwitch>(Resource.Id.sound_switch);
            syncWithTimerSwitch = dialog.FindViewById<MaterialSwitch>(Resource.Id.sync_with_timer_switch);
            label1 = dialog.FindViewById<TextView>(Resource.Id.label1);
            label2 = dialog.FindViewById<TextView>(Resource.Id.label2);
            label3 = dialog.FindViewById<TextView>(Resource.Id.label3);

            // A chained assignment reads IsStopped once and enables or disables every control
            // together, so settings cannot be edited while a session is running or paused.
            pomodoro_duration_slider.Enabled = break_duration_slider.Enabled = pomodoro_count_slider.Enabled = autoStartSwitch.Enabled = soundSwitch.Enabled = syncWithTimerSwitch.Enabled = label1.Enabled = label2.Enabled = label3.Enabled = FocusSessionManager.Current.IsStopped;

            autoStartSwitch.Checked = Settings.PomodoroAutoStart;
            syncWithTimerSwitch.Checked = Settings.PomodoroSyncWithTimer;
            // The sound setting is stored as an int where any nonzero value means on, and OnCancel
            // writes it back as 1 or 0.
            soundSwitch.Checked = Settings.PomodoroNotificationSound != 0;

            // This handler is attached after Checked has been set from Settings, so loading the
            // saved value plays no sound, while a user turning sound on hears the alert as a
            // preview.
            soundSwitch.CheckedChange += (_, e) =>
            {
                if (e.IsChecked)
                    FocusSessionManager.Current.PlaySoundAlert();
            };

            pomodoro_duration_slider.Value = Settings.PomodoroLengthMinutes;
            break_duration_slider.Value = Settings.PomodoroBreakLengthMinutes;
            pomodoro_count_slider.Value = Settings.PomodoroSessionCount;
            // The upper bounds are 120 minutes, 30 minutes and 20 sessions.
            pomodoro_duration_slider.ValueTo = 120;
            break_duration_slider.ValueTo = 30;
            pomodoro_count_slider.ValueTo = 20;
            // The labels are filled once by hand because the change listeners are only attached on
            // the next lines.
            OnValueChange(pomodoro_duration_slider);
            OnValueChange(break_duration_slider);
            OnValueChange(pomodoro_count_slider);
            AddOnChangeListener(pomodoro_duration_slider, OnValueChange);
            AddOnChangeListener(break_duration_slider, OnValueChange);
            AddOnChangeListener(pomodoro_count_slider, OnValueChange);
            return dialog;
        }

        /// <summary>
        /// A cancel (back press or a tap outside) is the only path that saves. While a session is
        /// active, the edits are dropped.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            if (FocusSessionManager.Current.IsActive)
                return;

            Settings.PomodoroAutoStart = autoStartSwitch.Checked;
            Settings.PomodoroSyncWithTimer = syncWithTimerSwitch.Checked;
            Settings.PomodoroNotificationSound = soundSwitch.Checked ? 1 : 0;
            Settings.PomodoroLengthMinutes = pomodoro_duration_slider.Value;
            Settings.PomodoroBreakLengthMinutes = break_duration_slider.Value;
            // The slider value is a float, so the cast truncates it, for example 4.0 becomes 4.
            Settings.PomodoroSessionCount = (int)pomodoro_count_slider.Value;
            // Init is called only after every setting has been written, so it reads the new
            // values.
            FocusSessionManager.Current.Init();
        }

        /// <summary>
        /// The slider is matched by reference to pick its label. A value of 25 becomes
        /// TimeSpan.FromMinutes(25) before formatting, and the count is printed with
        /// float.ToString, so 4 shows as "4".
        /// </summary>
        public void OnValueChange(Slider slider)
        {
            if (slider == pomodoro_duration_slider)
                label1.Text = $"{L(Resource.String.settings_pomodoro_length)}: " + Helper.FormatTimeSpan(TimeSpan.FromMinutes(slider.Value), 5);
            else if(slider == break_duration_slider)
                label2.Text = $"{L(Resource.String.settings_break_length)}: " + Helper.FormatTimeSpan(TimeSpan.FromMinutes(slider.Value), 5);
            else if (slider == pomodoro_count_slider)
                label3.Text = $"{L(Resource.String.settings_pomodoro_count)}: " + slider.Value.ToString();
        }
    }
}
