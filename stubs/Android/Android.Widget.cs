// Stands in for the views of Android.Widget: text views and fields, buttons, check boxes, images,
// progress bars and layouts, and Toast, which prints on the device's screen.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    /// <summary>Shows text; setting it (or typing into an editable one) raises TextChanged.</summary>
    public class TextView : View
    {
        string text = "";
        ICharSequence formatted;
        readonly Drawable[] compound = new Drawable[4];

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public virtual string Text
        {
            get => text;
            set => Replace(value, null, 0, text.Length);
        }

        public ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(text);
            set => Replace(value?.ToString(), value, 0, text.Length);
        }

        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public Typeface Typeface { get; set; } = Typeface.Default;
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public virtual InputTypes InputType { get; set; }
        public IKeyListener KeyListener { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public ColorStateList TextColors { get; private set; }
        public float TextSize { get; private set; }
        public ColorStateList CompoundDrawableTintList { get; set; }

        /// <summary>Adds text at the end, as typing does.</summary>
        public void Append(string text) => Replace(this.text + text, null, this.text.Length, 0);

        /// <summary>Sets the text; from start, before old characters were replaced by the rest of the new ones.</summary>
        void Replace(string value, ICharSequence styled, int start, int before)
        {
            value ??= "";
            int after = value.Length - (text.Length - before);
            text = value;
            formatted = styled;
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, start, before, after));
            OnTextChanged(TextFormatted, start, before, after);
        }

        protected virtual void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
        }

        /// <summary>The keyboard's action key (Done, Next ...); the EditorAction handlers get it first.</summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            // Nothing happens after the handlers here, whatever Handled is; Android moves focus on
            // Next and closes the keyboard on Done when no handler takes the action.
            var e = new EditorActionEventArgs(true, actionCode, null);
            EditorAction?.Invoke(this, e);
        }

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;

        public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);

        /// <summary>
        /// The drawables' bounds are left as they are; Android sets each to its intrinsic size.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
            => (compound[0], compound[1], compound[2], compound[3]) = (left, top, right, bottom);

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            Drawable D(int id) => id == 0 ? null : Resources.GetDrawable(id, null);
            SetCompoundDrawablesWithIntrinsicBounds(D(left), D(top), D(right), D(bottom));
        }

        public Drawable[] GetCompoundDrawables() => (Drawable[])compound.Clone();

        public class EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) : EventArgs
        {
            public bool Handled { get; set; } = handled;
            public ImeAction ActionId => actionId;
            public KeyEvent Event => e;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) => Focusable = true;
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) => Focusable = true;
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Focusable = true;
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => Focusable = true;
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Focusable = true;

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > Text.Length)
                throw new IndexOutOfBoundsException($"setSpan ({start} ... {stop}) ends beyond length {Text.Length}");
            (SelectionStart, SelectionEnd) = (start, stop);
        }

        public void SelectAll() => SetSelection(0, Text.Length);
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) => Focusable = Clickable = true;
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) => Focusable = Clickable = true;
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Focusable = Clickable = true;
        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => Focusable = Clickable = true;
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Focusable = Clickable = true;
    }

    /// <summary>A two-state button: a click toggles it, and a change raises CheckedChange.</summary>
    public abstract class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs(bool isChecked) : EventArgs
        {
            public bool IsChecked => isChecked;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>A click checks a radio button; it does not uncheck it.</summary>
        public override void Toggle()
        {
            if (!Checked)
                base.Toggle();
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }
        /// <summary>The colour the image is tinted with (SetColorFilter), if any.</summary>
        public Color? ColorFilter { get; private set; }
        public bool AdjustViewBounds { get; private set; }

        public virtual void SetImageResource(int resId) => Drawable = resId == 0 ? null : Resources.GetDrawable(resId, null);

        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public void SetColorFilter(Color color) => ColorFilter = color;

        public void ClearColorFilter() => ColorFilter = null;

        public void SetAdjustViewBounds(bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) => Focusable = Clickable = true;
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) => Focusable = Clickable = true;
    }

    public class ProgressBar : View
    {
        int max = 100, progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual int Max
        {
            get => max;
            set
            {
                max = System.Math.Max(0, value);
                progress = System.Math.Min(progress, max);
            }
        }

        /// <summary>The progress, kept within 0 .. Max.</summary>
        public virtual int Progress
        {
            get => progress;
            set => progress = System.Math.Clamp(value, 0, max);
        }
    }

    /// <summary>Counts the time since Base (on the elapsed-realtime clock) while it runs.</summary>
    public class Chronometer : TextView
    {
        long @base;

        public Chronometer(Context context) : base(context) { }
        public Chronometer(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public long Base
        {
            get => @base;
            set
            {
                @base = value;
                Update();
            }
        }

        public string Format { get; set; }
        public bool Started { get; private set; }

        public override string Text
        {
            get
            {
                if (Started)
                    Update();
                return base.Text;
            }
            set => base.Text = value;
        }

        public void Start()
        {
            Started = true;
            Update();
        }

        public void Stop()
        {
            Update();
            Started = false;
        }

        /// <summary>Shows the elapsed time as MM:SS or H:MM:SS (in Format's %s when set).</summary>
        void Update()
        {
            // A base in the future shows 00:00 here, where Android shows the time left with a
            // minus sign.
            var t = TimeSpan.FromSeconds(System.Math.Max(0, (Android.OS.SystemClock.ElapsedRealtime() - @base) / 1000));
            var s = t.TotalHours >= 1 ? $"{(int)t.TotalHours}:{t:mm\\:ss}" : t.ToString("mm\\:ss");
            var shown = Format == null ? s : Format.Replace("%s", s);
            if (shown != base.Text)
                base.Text = shown;
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public new class LayoutParams(int width, int height, float weight = 0) : MarginLayoutParams(width, height)
        {
            public float Weight { get; set; } = weight;
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A short message; Show prints it on the device's screen ("toast: TEXT") and keeps it in Device.Toasts.</summary>
    public class Toast : Java.Lang.Object
    {
        string text;

        public Toast(Context context)
        {
        }

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new(context) { text = text, Duration = duration };

        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.GetString(resId), duration);

        public void SetText(string s) => text = s;

        /// <summary>A shown toast is printed once; nothing of it stays on the screen to take away.</summary>
        public virtual void Cancel()
        {
        }

        public virtual void Show()
        {
            lock (global::Device.Device.Toasts)
                global::Device.Device.Toasts.Add(text);
            global::Device.Device.Print("toast: " + text);
        }
    }
}
