// Stands in for Material's Snackbar (Google.Android.Material.Snackbar): a short message with an
// optional action at the bottom of the screen. Show prints it on the device's screen
// ("snackbar: TEXT [ACTION]") and keeps it as the shown snackbar, whose action the device's
// user can click, until another one shows.
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Snackbar
{
    public abstract class BaseTransientBottomBar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        public int Duration { get; set; }
    }

    public class Snackbar : BaseTransientBottomBar
    {
        readonly View view;
        global::Android.Widget.Button action;
        Action<View> onAction;

        Snackbar(View view, string text, int duration)
        {
            this.view = view;
            Text = text;
            Duration = duration;
        }

        /// <summary>The snackbar on the screen, or null.</summary>
        public static Snackbar Shown { get; private set; }

        public string Text { get; }
        public int MaxLines { get; private set; } = 2;

        public static Snackbar Make(View view, string text, int duration) => new(view, text, duration);

        public static Snackbar Make(View view, int resId, int duration) => Make(view, view.Context.GetString(resId), duration);

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            action = string.IsNullOrEmpty(text) || clickHandler == null ? null : new global::Android.Widget.Button(view.Context) { Text = text };
            onAction = clickHandler;
            return this;
        }

        public Snackbar SetAction(int resId, Action<View> clickHandler) => SetAction(view.Context.GetString(resId), clickHandler);

        public Snackbar SetTextMaxLines(int maxLines)
        {
            MaxLines = maxLines;
            return this;
        }

        public void Show() => global::Device.Device.Main.Post(() =>
        {
            Shown = this;
            global::Device.Device.Print("snackbar: " + Text + (action != null ? " [" + action.Text + "]" : ""));
        });

        /// <summary>The device's user clicks the action: its handler runs and the snackbar goes.</summary>
        public bool ClickAction()
        {
            if (action == null || Shown != this)
                return false;
            Shown = null;
            onAction(action);
            return true;
        }
    }
}
