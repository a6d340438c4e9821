// Stands in for Android.App.Dialog: a window over the activity; Show and Dismiss open and close it
// in the device's list of dialogs (Device.Dialogs), the top one gets the back key.
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        Window window;
        bool created, canceled;
        IDialogInterfaceOnCancelListener cancelListener;
        IDialogInterfaceOnDismissListener dismissListener;
        internal string title;
        /// <summary>The dialog fragment that made the dialog, if any (a picker the device's user sets).</summary>
        internal Java.Lang.Object owner;
        internal bool cancelable = true, canceledOnTouchOutside = true;

        public Dialog(Context context) : this(context, 0)
        {
        }

        /// <summary>
        /// Theme 0 keeps the given context unchanged here, whereas Android then applies the
        /// context's default dialog theme.
        /// </summary>
        public Dialog(Context context, int themeResId) => Context = themeResId == 0 ? context : new ContextThemeWrapper(context, themeResId);

        public Context Context { get; }
        public bool IsShowing { get; private set; }

        public event EventHandler ShowEvent;
        public event EventHandler CancelEvent;

        public Window Window => window ??= new(Context);

        FrameLayout Content => Window.Content;

        public virtual void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, Content, true);
        }

        public virtual void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public virtual View FindViewById(int id) => window?.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void SetTitle(string title) => this.title = title;
        public virtual void SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
        public virtual void SetCancelable(bool flag) => cancelable = flag;
        public virtual void SetCanceledOnTouchOutside(bool cancel) => canceledOnTouchOutside = cancel;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        /// <summary>Back cancels the dialog when it is cancelable.</summary>
        public virtual void OnBackPressed()
        {
            if (cancelable)
                Cancel();
        }

        /// <summary>Windows change on the main thread: from another thread the call is posted there.</summary>
        static bool OffMain(Action action)
        {
            if (global::Device.Device.Main.IsCurrent)
                return false;
            global::Device.Device.Main.Post(action);
            return true;
        }

        public virtual void Show()
        {
            if (OffMain(Show) || IsShowing)
                return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            canceled = false;
            OnStart();
            IsShowing = true;
            global::Device.Device.AddDialog(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (OffMain(Dismiss) || !IsShowing)
                return;
            IsShowing = false;
            global::Device.Device.RemoveDialog(this);
            OnStop();
            dismissListener?.OnDismiss(this);
        }

        public virtual void Cancel()
        {
            if (OffMain(Cancel))
                return;
            if (!canceled)
            {
                canceled = true;
                CancelEvent?.Invoke(this, EventArgs.Empty);
                cancelListener?.OnCancel(this);
            }
            Dismiss();
        }
    }
}
