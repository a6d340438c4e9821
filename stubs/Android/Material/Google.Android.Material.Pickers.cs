// Stands in for Material's date and time pickers (Google.Android.Material.DatePicker, TimePicker):
// dialog fragments whose dialog shows the title and the chosen value (a text view) with OK and
// Cancel buttons. The device's user sets the value (Select, SetTime); OK hands it to the positive
// listeners.
using System.Globalization;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

namespace Google.Android.Material.DatePicker
{
    public interface IMaterialPickerOnPositiveButtonClickListener
    {
        void OnPositiveButtonClick(Java.Lang.Object selection);
    }

    /// <summary>The months a picker offers, from the month of Start to that of End (UTC milliseconds), weeks starting on FirstDayOfWeek (1 = Sunday).</summary>
    public sealed class CalendarConstraints : Java.Lang.Object
    {
        CalendarConstraints()
        {
        }

        public long Start { get; private init; }
        public long End { get; private init; }
        public int FirstDayOfWeek { get; private init; }

        public sealed class Builder : Java.Lang.Object
        {
            long start = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), end = new DateTimeOffset(2100, 12, 31, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            /// <summary>
            /// Only kept; no calendar here lays out weeks by it.
            /// </summary>
            int firstDayOfWeek;

            public Builder SetStart(long month) { start = month; return this; }
            public Builder SetEnd(long month) { end = month; return this; }
            public Builder SetFirstDayOfWeek(int firstDayOfWeek) { this.firstDayOfWeek = firstDayOfWeek; return this; }
            public CalendarConstraints Build() => new() { Start = start, End = end, FirstDayOfWeek = firstDayOfWeek };
        }
    }

    public class MaterialDatePicker : DialogFragment
    {
        readonly List<IMaterialPickerOnPositiveButtonClickListener> positive = new();
        int titleTextResId;
        CalendarConstraints constraints;
        global::Android.Widget.TextView header;

        public MaterialDatePicker()
        {
        }

        /// <summary>The chosen day: its midnight in UTC milliseconds (a Java.Lang.Long), or null.</summary>
        public Java.Lang.Object Selection { get; private set; }

        public bool AddOnPositiveButtonClickListener(IMaterialPickerOnPositiveButtonClickListener onPositiveButtonClickListener)
        {
            positive.Add(onPositiveButtonClickListener);
            return true;
        }

        /// <summary>
        /// A plain dialog with one text line stands in for Material's calendar; only Select, not
        /// the dialog, changes the day.
        /// </summary>
        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new AlertDialog.Builder(RequireContext())
            .SetTitle(titleTextResId == 0 ? "Select date" : RequireContext().GetString(titleTextResId))
            .SetView(header = new global::Android.Widget.TextView(RequireContext()) { Text = SelectionText })
            .SetNegativeButton("Cancel", null)
            .SetPositiveButton("OK", (_, _) =>
            {
                foreach (var listener in positive.ToArray())
                    listener.OnPositiveButtonClick(Selection);
            })
            .Create();

        string SelectionText => Selection == null ? "Selected date" : Utc((long)Selection).ToString("D", CultureInfo.CurrentCulture);

        /// <summary>The device's user picks a day; false (and no change) when it is not in the months the constraints offer.</summary>
        public bool Select(DateTime day)
        {
            day = day.Date;
            if (constraints != null && (day < Month(constraints.Start) || day >= Month(constraints.End).AddMonths(1)))
                return false;
            Selection = new Java.Lang.Long(Millis(day));
            if (header != null)
                header.Text = SelectionText;
            return true;
        }

        static DateTime Utc(long millis) => DateTimeOffset.FromUnixTimeMilliseconds(millis).UtcDateTime;

        static long Millis(DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeMilliseconds();

        static DateTime Month(long millis) => Utc(millis) is var d ? new DateTime(d.Year, d.Month, 1) : default;

        public sealed class Builder : Java.Lang.Object
        {
            readonly MaterialDatePicker picker = new();

            Builder()
            {
            }

            public static Builder DatePicker() => new();

            public Builder SetTitleText(int titleTextResId) { picker.titleTextResId = titleTextResId; return this; }
            /// <summary>The day of the time (UTC milliseconds) is selected.</summary>
            public Builder SetSelection(Java.Lang.Object selection) { picker.Selection = selection == null ? null : new Java.Lang.Long(Millis(Utc((long)selection).Date)); return this; }
            public Builder SetCalendarConstraints(CalendarConstraints bounds) { picker.constraints = bounds; return this; }
            public MaterialDatePicker Build() => picker;
        }
    }
}

namespace Google.Android.Material.TimePicker
{
    public static class TimeFormat
    {
        public const int Clock12h = 0;
        public const int Clock24h = 1;
    }

    public class MaterialTimePicker : DialogFragment
    {
        public const int InputModeClock = 0;
        public const int InputModeKeyboard = 1;

        readonly List<View.IOnClickListener> positive = new();
        string title;
        int titleResId, format;
        global::Android.Widget.TextView header;

        public MaterialTimePicker()
        {
        }

        public int Hour { get; private set; }
        public int Minute { get; private set; }
        public int InputMode { get; private set; }

        public bool AddOnPositiveButtonClickListener(View.IOnClickListener listener)
        {
            positive.Add(listener);
            return true;
        }

        /// <summary>
        /// A text line stands in for Material's clock face and keyboard entry; InputMode is only
        /// kept, and only SetTime changes the time.
        /// </summary>
        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog dialog = null;
            dialog = new AlertDialog.Builder(RequireContext())
                .SetTitle(title ?? (titleResId == 0 ? "Select time" : RequireContext().GetString(titleResId)))
                .SetView(header = new global::Android.Widget.TextView(RequireContext()) { Text = TimeText })
                .SetNegativeButton("Cancel", null)
                .SetPositiveButton("OK", (_, _) =>
                {
                    foreach (var listener in positive.ToArray())
                        listener.OnClick(dialog.GetButton(-1));
                })
                .Create();
            return dialog;
        }

        string TimeText => DateTime.Today.AddHours(Hour).AddMinutes(Minute).ToString(format == TimeFormat.Clock24h ? "HH:mm" : "h:mm tt", CultureInfo.CurrentCulture);

        /// <summary>The device's user sets the time (hour 0-23); false when it is no time of day.</summary>
        public bool SetTime(int hour, int minute)
        {
            if (hour is < 0 or > 23 || minute is < 0 or > 59)
                return false;
            (Hour, Minute) = (hour, minute);
            if (header != null)
                header.Text = TimeText;
            return true;
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly MaterialTimePicker picker = new();

            public Builder SetTitleText(int titleTextResId) { picker.titleResId = titleTextResId; return this; }
            public Builder SetTitleText(string titleText) { picker.title = titleText; return this; }
            public Builder SetTimeFormat(int format) { picker.format = format; return this; }
            public Builder SetHour(int hour) { picker.Hour = hour % 24; return this; }
            public Builder SetMinute(int minute) { picker.Minute = minute % 60; return this; }
            public Builder SetInputMode(int inputMode) { picker.InputMode = inputMode; return this; }
            public MaterialTimePicker Build() => picker;
        }
    }
}
