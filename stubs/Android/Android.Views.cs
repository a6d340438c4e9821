// Stands in for Android.Views: views and view groups as plain objects (id, tag, visibility, enabled,
// padding, layout params, parent and children) whose events fire when the device acts on them.
// There is no display: nothing is drawn, and a view's frame is what Layout set (nothing by default).
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterVertical = 16,
        Center = 17,
        Start = 8388611,
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = int.MinValue,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Mask = 255,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float x, y;

        internal MotionEvent(MotionEventActions action, float x, float y) => (Action, this.x, this.y) = (action, x, y);

        public MotionEventActions Action { get; private set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public float GetX() => x;
        public float GetY() => y;
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum Keycode
    {
        Enter = 66,
    }

    public class KeyEvent(KeyEventActions action, Keycode code) : Java.Lang.Object
    {
        public KeyEventActions Action => action;
        public Keycode KeyCode => code;
    }

    /// <summary>A context with its own theme, as views of a themed dialog or button get.</summary>
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) => ThemeResId = themeResId;

        protected ContextThemeWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public int ThemeResId { get; private set; }

        public override void SetTheme(int resid) => ThemeResId = resid;
    }

    public interface IViewParent : IJavaObject
    {
        IViewParent Parent { get; }
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    /// <summary>The insets a window hands its views; this device has no system bars, so they are empty.</summary>
    public sealed class WindowInsets : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        IOnClickListener onClick;
        IOnLongClickListener onLongClick;
        IOnTouchListener onTouch;
        IOnApplyWindowInsetsListener onApplyInsets;
        EventHandler click;
        EventHandler<LongClickEventArgs> longClick;
        Android.OS.Binder windowToken;
        bool focused;

        public View(Context context) => Context = context;
        /// <summary>
        /// The attribute constructors ignore attrs, so no id, padding or other XML attribute is
        /// read; Android's View reads them.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; internal set; }
        public Resources Resources => Context.Resources;
        public virtual int Id { get; set; } = -1;
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Clickable { get; set; }
        public virtual bool LongClickable { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool HapticFeedbackEnabled { get; set; } = true;
        public virtual float Alpha { get; set; } = 1;
        public virtual float TranslationY { get; set; }
        public virtual Drawable Background { get; set; }
        public virtual ColorStateList BackgroundTintList { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        /// <summary>
        /// This is always Ltr, while Android follows android:layoutDirection and the locale.
        /// </summary>
        public virtual LayoutDirection LayoutDirection => LayoutDirection.Ltr;
        public IViewParent Parent { get; internal set; }
        public int MinimumHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public bool IsFocused => focused;

        /// <summary>Visible, and so is every parent.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent is not View p || p.IsShown);

        public View RootView => Parent is View p ? p.RootView : this;

        /// <summary>The token of the window the view's tree is in (one per tree).</summary>
        public Android.OS.IBinder WindowToken => RootView.windowToken ??= new Android.OS.Binder();

        public event EventHandler Click
        {
            add { click += value; Clickable = true; }
            remove => click -= value;
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            onClick = l;
            Clickable = true;
        }

        public event EventHandler<LongClickEventArgs> LongClick
        {
            add { longClick += value; LongClickable = true; }
            remove => longClick -= value;
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
            onLongClick = l;
            LongClickable = true;
        }

        public void SetOnTouchListener(IOnTouchListener l) => onTouch = l;

        public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener listener) => onApplyInsets = listener;

        /// <summary>Runs the click listener and the Click handlers; false when there are none.</summary>
        public bool CallOnClick()
        {
            bool handled = onClick != null || click != null;
            onClick?.OnClick(this);
            click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        /// <summary>What a tap does: the view's click action, then its click listeners.</summary>
        public virtual bool PerformClick() => CallOnClick();

        /// <summary>What a long press does: the long-click listener, else the LongClick handlers; false when not handled.</summary>
        public virtual bool PerformLongClick()
        {
            if (onLongClick != null)
                return onLongClick.OnLongClick(this);
            var e = new LongClickEventArgs(true);
            longClick?.Invoke(this, e);
            return longClick != null && e.Handled;
        }

        /// <summary>A touch reaches the touch listener of an enabled view, else (or when the listener leaves it) OnTouchEvent;
        /// true when the view takes it.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => Enabled && onTouch?.OnTouch(this, e) == true || OnTouchEvent(e);

        /// <summary>The Java view behind a bound peer takes the touch; else a clickable view does, and lifting it inside
        /// an enabled view is a click.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (global::Device.Jvm.JavaView.Touch(this, e))
                return true;
            if (!Clickable && !LongClickable)
                return false;
            // An Up performs the click wherever it lands, and no long click ever comes from
            // touches; Android checks that the press stayed inside the view and times long
            // presses.
            if (Enabled && e.ActionMasked == MotionEventActions.Up)
                PerformClick();
            return true;
        }

        public View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public bool Post(Action action)
        {
            global::Device.Device.Main.Post(action, 0, this);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            global::Device.Device.Main.Post(action, delayMillis, this);
            return true;
        }

        public bool RemoveCallbacks(Action action)
        {
            global::Device.Device.Main.Remove(action, this);
            return true;
        }

        /// <summary>Takes the focus from any other view of the same tree; a hidden or unfocusable view cannot.</summary>
        public bool RequestFocus()
        {
            if (!Focusable || !IsShown)
                return false;
            RootView.ClearFocusTree();
            focused = true;
            return true;
        }

        internal virtual void ClearFocusTree() => focused = false;

        /// <summary>Asks for the view to be drawn again, at the device's next traversal once it has a size.</summary>
        public void Invalidate()
        {
            dirty = true;
            global::Device.Device.RequestTraversal();
        }

        internal bool dirty;

        /// <summary>The view's last drawing (OnDraw on a bitmap of its size), or null.</summary>
        internal Android.Graphics.Bitmap drawing;

        internal void Draw()
        {
            dirty = false;
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(Width, Height, Android.Graphics.Bitmap.Config.Argb8888);
            OnDraw(new Canvas(bitmap));
            drawing = bitmap;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Resources.GetDrawable(resid, null);

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(DefaultSize(0, widthMeasureSpec), DefaultSize(MinimumHeight, heightMeasureSpec));

        static int DefaultSize(int size, int spec) => MeasureSpec.GetMode(spec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(spec);

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            (Left, Top, Right, Bottom) = (l, t, r, b);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public static class MeasureSpec
        {
            const int ModeMask = 3 << 30;
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }

        public class LongClickEventArgs(bool handled) : EventArgs
        {
            public bool Handled { get; set; } = handled;
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : IJavaObject
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnApplyWindowInsetsListener : IJavaObject
        {
            WindowInsets OnApplyWindowInsets(View v, WindowInsets insets);
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.Parent = this;
            children.Insert(index < 0 ? children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public virtual void RemoveViewAt(int index) => RemoveView(children[index]);

        public virtual void RemoveAllViews()
        {
            foreach (var child in children.ToArray())
                RemoveView(child);
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) => Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>The layout params of a child inflated into this group, from its layout_* attributes.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new MarginLayoutParams(Context, attrs);

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
                if (child.FindViewTraversal(id) is { } found)
                    return found;
            return null;
        }

        internal override void ClearFocusTree()
        {
            base.ClearFocusTree();
            foreach (var child in children)
                child.ClearFocusTree();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(Context c, IAttributeSet attrs) : this(Size(c, attrs, "layout_width"), Size(c, attrs, "layout_height"))
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }

            internal static int Size(Context c, IAttributeSet attrs, string name) => attrs.GetAttributeValue(LayoutInflater.AndroidNs, name) switch
            {
                null => WrapContent,
                "match_parent" or "fill_parent" => MatchParent,
                "wrap_content" => WrapContent,
                var v => (int)c.Resources.Dimension(v),
            };
        }

        public class MarginLayoutParams : LayoutParams
        {
            int? start, end;

            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                int M(string name, int fallback) => attrs.GetAttributeValue(LayoutInflater.AndroidNs, "layout_margin" + name) is { } v ? (int)c.Resources.Dimension(v) : fallback;
                int all = M("", 0), h = M("Horizontal", all), v = M("Vertical", all);
                SetMargins(M("Left", h), M("Top", v), M("Right", h), M("Bottom", v));
                if (attrs.GetAttributeValue(LayoutInflater.AndroidNs, "layout_marginStart") != null)
                    MarginStart = M("Start", 0);
                if (attrs.GetAttributeValue(LayoutInflater.AndroidNs, "layout_marginEnd") != null)
                    MarginEnd = M("End", 0);
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            /// <summary>The start margin; on this left-to-right device the left one unless set.</summary>
            public int MarginStart { get => start ?? LeftMargin; set => start = value; }
            public int MarginEnd { get => end ?? RightMargin; set => end = value; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    /// <summary>The soft keyboard: shown for the focused view that asks, hidden by its window's token.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        /// <summary>The view the shown keyboard types into, else null.</summary>
        internal View Target { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            if (!view.IsFocused)
                return false;
            Target = view;
            return true;
        }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            if (Target == null || Target.WindowToken != windowToken)
                return false;
            Target = null;
            return true;
        }
    }

    public enum ImeAction
    {
        ImeNull = 0,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }
}
