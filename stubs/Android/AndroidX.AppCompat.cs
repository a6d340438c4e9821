// Stands in for AndroidX.AppCompat: AppCompatActivity with its support action bar, the night mode of
// AppCompatDelegate, AlertDialog (its title, message, items, custom view and buttons are real views:
// the buttons have the framework ids button1/2/3, positive/negative/neutral), and the widgets
// Toolbar (menu, navigation, title), PopupMenu (shown in the device's popups) and SwitchCompat.
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace AndroidX.AppCompat.App
{
    [Register("androidx/appcompat/app/AppCompatActivity")]
    public class AppCompatActivity : Fragment.App.FragmentActivity
    {
        internal bool night;

        public AppCompatActivity() { }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ActionBar SupportActionBar { get; private set; }

        /// <summary>The toolbar acts as the action bar: its title is the activity's, its navigation is the home item.</summary>
        public void SetSupportActionBar(Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(this, toolbar);
            if (toolbar != null && Title != null)
                toolbar.Title = Title;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            night = AppCompatDelegate.IsNight;
            lock (AppCompatDelegate.active)
                AppCompatDelegate.active.Add(this);
            base.OnCreate(savedInstanceState);
        }

        protected override void OnDestroy()
        {
            lock (AppCompatDelegate.active)
                AppCompatDelegate.active.Remove(this);
            base.OnDestroy();
        }
    }

    [Register("androidx/appcompat/app/ActionBar")]
    public sealed class ActionBar : Java.Lang.Object
    {
        readonly Toolbar toolbar;

        internal ActionBar(AppCompatActivity activity, Toolbar toolbar)
        {
            this.toolbar = toolbar;
            toolbar.NavigationClick += (_, _) => activity.OnOptionsItemSelected(new MenuItemImpl(toolbar.menu, 0, Android.Resource.Id.Home, 0, activity.Title));
        }

        /// <summary>Shows the navigation (up) button, which gives the activity the home item.</summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => toolbar.ShowNavigation(showHomeAsUp);
    }

    /// <summary>The app's night mode: setting a new one recreates the running activities whose night state changes.</summary>
    public static class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        internal static readonly List<AppCompatActivity> active = new();
        static int mode = ModeNightFollowSystem;

        public static int DefaultNightMode
        {
            get => mode;
            set
            {
                if (mode == value)
                    return;
                mode = value;
                AppCompatActivity[] activities;
                lock (active)
                    activities = active.ToArray();
                foreach (var a in activities.Where(a => a.night != IsNight))
                    a.Recreate();
            }
        }

        internal static bool IsNight => mode == ModeNightYes
            || mode == ModeNightFollowSystem && Android.App.Application.Context.Resources.Configuration.UiMode.HasFlag(Android.Content.Res.UiMode.NightYes);
    }

    [Register("androidx/appcompat/app/AppCompatDialog")]
    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }

        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    /// <summary>A dialog of a title, a message, a list of items (plain or single choice), a custom view and up to three buttons.
    /// A button or plain item click runs its handler, then dismisses the dialog.</summary>
    [Register("androidx/appcompat/app/AlertDialog")]
    public class AlertDialog : AppCompatDialog
    {
        internal string message;
        internal View view;
        internal string[] items;
        internal bool singleChoice;
        internal int checkedItem = -1;
        internal EventHandler<DialogClickEventArgs> itemHandler;
        internal readonly (string Text, EventHandler<DialogClickEventArgs> Handler)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[3];
        readonly Button[] buttonViews = new Button[3];
        TextView messageView;

        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        /// <summary>The list of the items, once the dialog is created.</summary>
        internal ListView ListView { get; private set; }

        public void SetMessage(string message)
        {
            this.message = message;
            if (messageView != null)
                Text(messageView, message);
        }

        static void Text(TextView view, string text)
        {
            view.Text = text;
            view.Visibility = string.IsNullOrEmpty(text) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>The button of DialogButtonType (-1 positive, -2 negative, -3 neutral), once the dialog is created.</summary>
        public Button GetButton(int whichButton) => whichButton is >= -3 and <= -1 ? buttonViews[-1 - whichButton] : null;

        /// <summary>Builds the window's content as views, top to bottom.</summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var root = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            var titleView = new TextView(Context);
            Text(titleView, title);
            root.AddView(titleView);
            Text(messageView = new TextView(Context), message);
            root.AddView(messageView);
            if (items != null)
            {
                ListView = new ListView(Context) { Adapter = new ItemAdapter(this) };
                ListView.ItemClick += (_, e) =>
                {
                    if (singleChoice)
                    {
                        checkedItem = e.Position;
                        ((BaseAdapter)ListView.Adapter).NotifyDataSetChanged();
                    }
                    itemHandler?.Invoke(this, new DialogClickEventArgs(e.Position));
                    if (!singleChoice)
                        Dismiss();
                };
                root.AddView(ListView);
            }
            if (view != null)
            {
                var custom = new FrameLayout(Context);
                custom.AddView(view);
                root.AddView(custom);
            }
            var bar = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
            foreach (int which in new[] { -3, -2, -1 })
            {
                var (text, handler) = buttons[-1 - which];
                var button = buttonViews[-1 - which] = new Button(Context) { Id = Android.Resource.Id.Button1 - 1 - which };
                Text(button, text);
                button.Click += (_, _) =>
                {
                    handler?.Invoke(this, new DialogClickEventArgs(which));
                    Dismiss();
                };
                bar.AddView(button);
            }
            root.AddView(bar);
            SetContentView(root);
        }

        /// <summary>The rows of the items: text, or a radio button for single choice.</summary>
        sealed class ItemAdapter(AlertDialog dialog) : BaseAdapter
        {
            public override int Count => dialog.items.Length;
            public override Java.Lang.Object GetItem(int position) => dialog.items[position];
            public override long GetItemId(int position) => position;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var row = convertView as TextView ?? (dialog.singleChoice ? new RadioButton(dialog.Context) { Clickable = false } : new TextView(dialog.Context));
                row.Text = dialog.items[position];
                if (row is RadioButton radio)
                    radio.Checked = position == dialog.checkedItem;
                return row;
            }
        }

        [Register("androidx/appcompat/app/AlertDialog$Builder")]
        public class Builder : Java.Lang.Object
        {
            readonly int themeResId;
            string title, message;
            View view;
            string[] items;
            int checkedItem = -1;
            bool singleChoice, cancelable = true;
            EventHandler<DialogClickEventArgs> itemHandler;
            readonly (string, EventHandler<DialogClickEventArgs>)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[3];

            public Builder(Context context) : this(context, 0) { }

            public Builder(Context context, int themeResId)
            {
                Context = context;
                this.themeResId = themeResId;
            }

            public Context Context { get; }

            public virtual Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public virtual Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));

            public virtual Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public virtual Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));

            public virtual Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            public virtual Builder SetCancelable(bool cancelable)
            {
                this.cancelable = cancelable;
                return this;
            }

            public virtual Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                (this.items, itemHandler, singleChoice) = (items, handler, false);
                return this;
            }

            /// <summary>Items of which one is checked (none with -1); a click checks the item and runs the handler, the dialog stays.</summary>
            internal Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                (this.items, itemHandler, singleChoice, this.checkedItem) = (items, handler, true, checkedItem);
                return this;
            }

            Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons[-1 - which] = (text, handler);
                return this;
            }

            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-1, text, handler);
            public virtual Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-1, Context.GetString(textId), handler);
            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-2, text, handler);
            public virtual Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-2, Context.GetString(textId), handler);
            public virtual Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-3, text, handler);
            public virtual Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-3, Context.GetString(textId), handler);

            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(Context, themeResId) { title = title, message = message, view = view, items = items, singleChoice = singleChoice, checkedItem = checkedItem, itemHandler = itemHandler };
                buttons.CopyTo(dialog.buttons, 0);
                dialog.SetCancelable(cancelable);
                dialog.SetCanceledOnTouchOutside(cancelable);
                return dialog;
            }

            public virtual AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
        public static Drawable GetDrawable(Context context, int resId) => context.Resources.GetDrawable(resId, null);
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>A bar with a navigation button, a title and subtitle, and a menu whose shown-as-action items are
    /// views with the items' ids; a click on a menu item raises MenuItemClick, on the navigation button NavigationClick.</summary>
    [Register("androidx/appcompat/widget/Toolbar")]
    public class Toolbar : ViewGroup
    {
        internal readonly MenuBuilder menu;
        readonly ImageButton navButton;
        readonly TextView titleView;
        readonly LinearLayout actions;

        public Toolbar(Context context) : this(context, null) { }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            menu = new MenuBuilder(context) { Callback = OnMenuItem };
            navButton = new ImageButton(context) { Visibility = ViewStates.Gone };
            navButton.Click += (_, _) => NavigationClick?.Invoke(this, new NavigationClickEventArgs(navButton));
            AddView(navButton);
            AddView(titleView = new TextView(context));
            AddView(actions = new LinearLayout(context));
            // Of the layout's attributes only navigationIcon and title are read in this stub,
            // while the AndroidX Toolbar also reads others such as subtitle.
            string A(string name) => attrs?.GetAttributeValue(LayoutInflater.AppNs, name);
            if (A("navigationIcon") is { } icon)
                SetNavigationIcon(LayoutInflater.ResId(icon));
            Title = LayoutInflater.Text(A("title"));
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        public IMenu Menu => menu;

        /// <summary>The navigation button; gone until an icon is set.</summary>
        internal View NavigationButton => navButton;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, menu);

        public string Title
        {
            get => titleView.Text;
            set
            {
                titleView.Text = value ?? "";
                titleView.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public void SetTitle(int resId) => Title = Context.GetString(resId);

        public void SetNavigationIcon(int resId)
        {
            navButton.SetImageResource(resId);
            ShowNavigation(resId != 0);
        }

        internal void ShowNavigation(bool show) => navButton.Visibility = show ? ViewStates.Visible : ViewStates.Gone;

        bool OnMenuItem(IMenuItem item)
        {
            if (MenuItemClick == null)
                return false;
            var e = new MenuItemClickEventArgs(true, item);
            MenuItemClick(this, e);
            return e.Handled;
        }

        /// <summary>The views of the visible items shown as action, made again from the menu as it is now.</summary>
        internal void SyncActions()
        {
            actions.RemoveAllViews();
            foreach (var item in menu.items.Where(i => i.IsVisible && (i.ShowAsAction & (ShowAsAction.Always | ShowAsAction.IfRoom)) != 0))
            {
                var view = new TextView(Context) { Id = item.ItemId, Text = item.Title, Enabled = item.IsEnabled };
                view.Click += (_, _) => menu.PerformItemAction(item);
                actions.AddView(view);
            }
        }

        internal override View FindViewTraversal(int id)
        {
            SyncActions();
            return base.FindViewTraversal(id);
        }

        public class MenuItemClickEventArgs(bool handled, IMenuItem item) : EventArgs
        {
            public bool Handled { get; set; } = handled;
            public IMenuItem Item => item;
        }

        public class NavigationClickEventArgs(View view) : EventArgs
        {
            public View View => view;
        }
    }

    /// <summary>A menu shown over the screen, anchored to a view; while shown it is one of the device's popups.
    /// A click on an item raises MenuItemClick and closes the popup (an item with a submenu opens it instead).</summary>
    [Register("androidx/appcompat/widget/PopupMenu")]
    public class PopupMenu : Java.Lang.Object
    {
        readonly MenuBuilder menu;

        public PopupMenu(Context context, View anchor)
        {
            Anchor = anchor;
            menu = new MenuBuilder(context) { Callback = OnMenuItem };
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        internal View Anchor { get; }
        internal bool ForceShowIcon { get; private set; }
        public IMenu Menu => menu;

        public void Inflate(int menuRes) => new MenuInflater(menu.Context).Inflate(menuRes, menu);

        public void SetForceShowIcon(bool forceShowIcon) => ForceShowIcon = forceShowIcon;

        public void Show()
        {
            lock (global::Device.Device.Popups)
                if (!global::Device.Device.Popups.Contains(menu))
                    global::Device.Device.Popups.Add(menu);
        }

        public void Dismiss()
        {
            lock (global::Device.Device.Popups)
                global::Device.Device.Popups.Remove(menu);
        }

        bool OnMenuItem(IMenuItem item)
        {
            bool handled = false;
            if (MenuItemClick != null)
            {
                var e = new MenuItemClickEventArgs(true, item);
                MenuItemClick(this, e);
                handled = e.Handled;
            }
            if (!item.HasSubMenu)
                Dismiss();
            return handled;
        }

        public class MenuItemClickEventArgs(bool handled, IMenuItem item) : EventArgs
        {
            public bool Handled { get; set; } = handled;
            public IMenuItem Item => item;
        }
    }

    [Register("androidx/appcompat/widget/SwitchCompat")]
    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }

        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
