// Stands in for AndroidX.Fragment.App: fragments and their managers. A FragmentActivity drives its
// fragments' lifecycle with its own; a transaction (run on the main loop shortly after Commit, at
// once with CommitNow) adds, replaces or removes fragments, runs their lifecycle and puts each
// fragment's view into its container view. A DialogFragment shows its dialog while started.
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Activity;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;

namespace AndroidX.Fragment.App
{
    [Register("androidx/fragment/app/Fragment")]
    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Attached = 1, Created = 2, ViewCreated = 3, Started = 4, Resumed = 5;
        internal int state, maxState = Resumed;
        internal FragmentManager manager;
        internal int containerId;
        internal ViewGroup container;
        internal bool fromLayout, removing;
        FragmentManager child;
        List<Action> onAttach;

        public Fragment() { }

        public Bundle Arguments { get; set; }
        internal string Tag { get; set; }
        internal int Id { get; set; }
        public View View { get; private set; }
        public FragmentActivity Activity => manager?.Activity;
        public Context Context => Activity;
        public Resources Resources => RequireContext().Resources;
        public bool IsAdded => manager != null && !removing;
        internal FragmentManager ParentFragmentManager => manager ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not associated with a fragment manager.");
        public FragmentManager ChildFragmentManager => child ??= new FragmentManager(this);

        public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");

        public void StartActivity(Intent intent) => (Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to Activity")).StartActivity(intent);

        public bool ShouldShowRequestPermissionRationale(string permission) => Activity?.ShouldShowRequestPermissionRationale(permission) ?? false;

        /// <summary>A launcher through the host activity; allowed until the fragment is created (through OnCreate, also in OnCreateView).</summary>
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback)
        {
            if (state > Created)
                throw new Java.Lang.IllegalStateException("Fragment " + this + " is attempting to registerForActivityResult after being created. Fragments must call registerForActivityResult() before they are created (i.e. initialization, onAttach(), or onCreate()).");
            var launcher = new Launcher();
            if (Activity != null)
                launcher.registered = Activity.Register(contract, callback);
            else
                (onAttach ??= new()).Add(() => launcher.registered = Activity.Register(contract, callback));
            return launcher;
        }

        sealed class Launcher : ActivityResultLauncher
        {
            internal ActivityResultLauncher registered;

            public override void Launch(Java.Lang.Object input)
                => (registered ?? throw new Java.Lang.IllegalStateException("Operation cannot be started before fragment is in created state")).Launch(input);
        }

        public virtual void OnAttach(Context context) { }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }

        public virtual void OnStart() { }

        public virtual void OnResume() { }

        public virtual void OnPause() { }

        public virtual void OnStop() { }

        public virtual void OnDestroyView() { }

        public virtual void OnDestroy() { }

        public virtual void OnDetach() { }

        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        /// <summary>The inflater the fragment's view is made with.</summary>
        internal virtual LayoutInflater GetLayoutInflater() => LayoutInflater.From(Activity);

        /// <summary>After OnViewCreated: the view is there (or the fragment has none).</summary>
        internal virtual void ViewReady() { }

        /// <summary>Moves the fragment up or down its lifecycle, one step at a time, to the state.</summary>
        internal void MoveTo(int target)
        {
            while (state < target)
            {
                switch (state)
                {
                    case Initializing:
                        state = Attached;
                        OnAttach(Activity);
                        if (onAttach != null)
                            foreach (var a in onAttach)
                                a();
                        onAttach = null;
                        break;
                    case Attached:
                        state = Created;
                        // Always null, here and in the view callbacks; AndroidX passes the saved
                        // state when the fragment is restored.
                        OnCreate(null);
                        child?.Dispatch(Created);
                        break;
                    case Created:
                        if (!fromLayout)
                            CreateView();
                        state = ViewCreated;
                        ViewReady();
                        child?.Dispatch(ViewCreated);
                        break;
                    case ViewCreated:
                        state = Started;
                        OnStart();
                        child?.Dispatch(Started);
                        break;
                    case Started:
                        state = Resumed;
                        OnResume();
                        child?.Dispatch(Resumed);
                        break;
                }
            }
            while (state > target)
            {
                switch (state)
                {
                    case Resumed:
                        child?.Dispatch(Started);
                        state = Started;
                        OnPause();
                        break;
                    case Started:
                        child?.Dispatch(ViewCreated);
                        state = ViewCreated;
                        OnStop();
                        break;
                    case ViewCreated:
                        child?.Dispatch(Created);
                        state = Created;
                        OnDestroyView();
                        if (View?.Parent is ViewGroup parent)
                            parent.RemoveView(View);
                        View = null;
                        break;
                    case Created:
                        child?.Dispatch(Initializing);
                        state = Attached;
                        OnDestroy();
                        break;
                    case Attached:
                        state = Initializing;
                        OnDetach();
                        break;
                }
            }
        }

        /// <summary>Makes the view with OnCreateView and puts it into the container (when the fragment has one).</summary>
        internal View CreateView()
        {
            var parent = container;
            if (parent == null && containerId != 0 && !fromLayout)
                container = parent = manager.FindContainer(containerId)
                    ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + containerId.ToString("x") + " (" + global::Device.Device.Resources.Name(containerId) + ") for fragment " + this);
            View = OnCreateView(GetLayoutInflater(), parent, null);
            if (View != null)
            {
                if (!fromLayout)
                    parent?.AddView(View);
                OnViewCreated(View, null);
            }
            return View;
        }

        public override string ToString() => GetType().Name + "{" + Handle.ToString("x") + (Id != 0 ? " id=0x" + Id.ToString("x") : "") + (Tag != null ? " tag=" + Tag : "") + "}";
    }

    /// <summary>A fragment that shows a dialog (OnCreateDialog, or a plain dialog holding its view) while it is started.</summary>
    [Register("androidx/fragment/app/DialogFragment")]
    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        bool cancelable = true, dismissed, viewDestroyed;

        public DialogFragment() { }

        internal Dialog Dialog { get; private set; }
        bool showsDialog;

        public bool Cancelable
        {
            get => cancelable;
            set
            {
                cancelable = value;
                Dialog?.SetCancelable(value);
            }
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void Dismiss() => Dismiss(false);

        public void DismissAllowingStateLoss() => Dismiss(true);

        void Dismiss(bool allowStateLoss)
        {
            if (dismissed)
                return;
            dismissed = true;
            if (Dialog != null)
            {
                Dialog.SetOnDismissListener(null);
                Dialog.Dismiss();
            }
            viewDestroyed = true;
            var remove = ParentFragmentManager.BeginTransaction().Remove(this);
            if (allowStateLoss)
                remove.CommitAllowingStateLoss();
            else
                remove.Commit();
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new(RequireContext());

        public virtual void SetupDialog(Dialog dialog, int style) { }

        public virtual void OnCancel(IDialogInterface dialog) { }

        /// <summary>The dialog went away: the fragment goes with it.</summary>
        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!viewDestroyed)
                Dismiss(true);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            showsDialog = containerId == 0;
        }

        internal override LayoutInflater GetLayoutInflater()
        {
            if (!showsDialog)
                return base.GetLayoutInflater();
            Dialog = OnCreateDialog(null);
            Dialog.owner = this;
            SetupDialog(Dialog, 0);
            return LayoutInflater.From(Dialog.Context);
        }

        internal override void ViewReady()
        {
            if (!showsDialog || Dialog == null)
                return;
            if (View != null)
                Dialog.SetContentView(View);
            Dialog.SetCancelable(cancelable);
            Dialog.SetOnCancelListener(this);
            Dialog.SetOnDismissListener(this);
        }

        public override void OnStart()
        {
            base.OnStart();
            if (Dialog != null)
            {
                viewDestroyed = false;
                Dialog.Show();
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (Dialog == null)
                return;
            viewDestroyed = true;
            Dialog.SetOnDismissListener(null);
            Dialog.Dismiss();
            if (!dismissed)
                OnDismiss(Dialog);
            Dialog = null;
        }
    }

    /// <summary>An activity that hosts fragments: its SupportFragmentManager follows the activity's lifecycle,
    /// and its layouts may hold fragments (a &lt;fragment&gt; element or a FragmentContainerView with android:name).</summary>
    [Register("androidx/fragment/app/FragmentActivity")]
    public class FragmentActivity : ComponentActivity, LayoutInflater.IFactory2
    {
        FragmentManager fragments;

        public FragmentActivity() { }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.Dispatch(Fragment.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.stateSaved = false;
            SupportFragmentManager.Dispatch(Fragment.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.stateSaved = false;
            SupportFragmentManager.Dispatch(Fragment.Resumed);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SupportFragmentManager.Dispatch(Fragment.Started);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SupportFragmentManager.stateSaved = true;
            SupportFragmentManager.Dispatch(Fragment.ViewCreated);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.Dispatch(Fragment.Initializing);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            SupportFragmentManager.stateSaved = true;
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            SupportFragmentManager.DispatchConfigurationChanged(newConfig);
        }

        public View OnCreateView(string name, Context context, IAttributeSet attrs) => null;

        /// <summary>Inflates the fragment elements of a layout; other elements are left to the inflater.</summary>
        public View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
        {
            bool element = name == "fragment";
            if (!element && name != "androidx.fragment.app.FragmentContainerView")
                return null;
            string A(string a) => attrs.GetAttributeValue(LayoutInflater.AndroidNs, a);
            var className = A("name") ?? attrs.GetAttributeValue(null, "class");
            int id = A("id") is { } idRef ? LayoutInflater.ResId(idRef) : 0;
            var manager = SupportFragmentManager;
            var container = element ? null : new FragmentContainerView(context, attrs) { Id = id };
            if (className == null)
                return container ?? throw new InflateException("Binary XML file: Must specify unique android:id, android:tag, or have a parent with an id for " + name);
            var type = global::Device.Device.JavaType(className) ?? throw new InflateException("Unable to instantiate fragment " + className + ": make sure class name exists");
            var fragment = (Fragment)Activator.CreateInstance(type);
            fragment.Id = id;
            fragment.Tag = A("tag");
            if (element)
            {
                fragment.fromLayout = true;
                fragment.containerId = id;
                manager.Add(fragment);
                fragment.MoveTo(Math.Max(manager.state, Fragment.Created));
                var view = fragment.CreateView() ?? throw new Java.Lang.IllegalStateException("Fragment " + className + " did not create a view.");
                view.Id = id;
                fragment.MoveTo(Math.Max(manager.state, Fragment.ViewCreated));
                return view;
            }
            fragment.container = container;
            manager.BeginTransaction().Add(id, fragment, fragment.Tag).CommitNowAllowingStateLoss();
            return container;
        }
    }

    /// <summary>The view that holds a fragment's view; with android:name it makes the fragment itself.</summary>
    [Register("androidx/fragment/app/FragmentContainerView")]
    public sealed class FragmentContainerView : Android.Widget.FrameLayout
    {
        public FragmentContainerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>The fragments of an activity (or a fragment's children) and their transactions.</summary>
    [Register("androidx/fragment/app/FragmentManager")]
    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly Fragment parent;
        internal readonly List<Fragment> added = new();
        readonly List<FragmentTransaction> pending = new();
        internal int state;
        internal bool stateSaved;

        internal FragmentManager(FragmentActivity activity) => this.activity = activity;

        /// <summary>A fragment's child manager, at its parent's state.</summary>
        internal FragmentManager(Fragment parent) => (this.parent, state) = (parent, parent.state);

        internal FragmentActivity Activity => activity ?? parent.Activity;

        public FragmentTransaction BeginTransaction() => new(this);

        public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.Id == id);

        public Fragment FindFragmentByTag(string tag) => tag == null ? null : added.LastOrDefault(f => f.Tag == tag);

        internal ViewGroup FindContainer(int id) => (activity != null ? activity.FindViewById(id) : parent.View?.FindViewById(id)) as ViewGroup;

        internal void Add(Fragment fragment)
        {
            if (added.Contains(fragment))
                throw new Java.Lang.IllegalStateException("Fragment already added: " + fragment);
            added.Add(fragment);
            fragment.manager = this;
            fragment.removing = false;
        }

        internal void Remove(Fragment fragment)
        {
            fragment.removing = true;
            fragment.MoveTo(Fragment.Initializing);
            added.Remove(fragment);
            fragment.manager = null;
        }

        /// <summary>The state the manager's host reached; every fragment follows it (up to its own limit).</summary>
        internal void Dispatch(int state)
        {
            this.state = state;
            foreach (var f in added.ToList())
                f.MoveTo(Math.Min(state, f.maxState));
        }

        internal void DispatchConfigurationChanged(Configuration newConfig)
        {
            foreach (var f in added.ToList())
            {
                f.OnConfigurationChanged(newConfig);
                f.ChildFragmentManager.DispatchConfigurationChanged(newConfig);
            }
        }

        internal void Enqueue(FragmentTransaction transaction, bool allowStateLoss)
        {
            // Only the saved state is checked; without allowStateLoss AndroidX also throws once
            // the manager is destroyed or has no host, where this still queues the transaction.
            if (stateSaved && !allowStateLoss)
                throw new Java.Lang.IllegalStateException("Can not perform this action after onSaveInstanceState");
            lock (pending)
                pending.Add(transaction);
            global::Device.Device.Main.Post(ExecutePendingTransactions);
        }

        /// <summary>Runs the committed transactions, oldest first.</summary>
        internal void ExecutePendingTransactions()
        {
            while (true)
            {
                FragmentTransaction next;
                lock (pending)
                {
                    if (pending.Count == 0)
                        return;
                    next = pending[0];
                    pending.RemoveAt(0);
                }
                next.Run();
            }
        }
    }

    [Register("androidx/fragment/app/FragmentTransaction")]
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> ops = new();
        bool committed;

        internal FragmentTransaction(FragmentManager manager) => this.manager = manager;

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        internal FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            if (tag != null && fragment.Tag != null && fragment.Tag != tag)
                throw new Java.Lang.IllegalStateException("Can't change tag of fragment " + fragment + ": was " + fragment.Tag + " now " + tag);
            ops.Add(() =>
            {
                fragment.Tag = tag ?? fragment.Tag;
                // A fragment already at another container id just moves here when the transaction
                // runs; AndroidX throws while the transaction is built.
                if (containerViewId != 0)
                    fragment.Id = fragment.containerId = containerViewId;
                manager.Add(fragment);
                fragment.MoveTo(Math.Min(manager.state, fragment.maxState));
            });
            return this;
        }

        /// <summary>Removes the fragments in the container, then adds the fragment there.</summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            // A zero container id is accepted here; AndroidX throws an IllegalArgumentException
            // for it.
            ops.Add(() =>
            {
                foreach (var old in manager.added.Where(f => f.containerId == containerViewId && f != fragment).ToList())
                    manager.Remove(old);
            });
            return Add(containerViewId, fragment, null);
        }

        internal FragmentTransaction Remove(Fragment fragment)
        {
            ops.Add(() =>
            {
                if (manager.added.Contains(fragment))
                    manager.Remove(fragment);
            });
            return this;
        }

        internal int Commit() => Commit(false);

        public int CommitAllowingStateLoss() => Commit(true);

        int Commit(bool allowStateLoss)
        {
            Seal();
            manager.Enqueue(this, allowStateLoss);
            return -1;
        }

        /// <summary>Runs the transaction at once (on the main thread).</summary>
        public void CommitNow()
        {
            if (manager.stateSaved)
                throw new Java.Lang.IllegalStateException("Can not perform this action after onSaveInstanceState");
            CommitNowAllowingStateLoss();
        }

        internal void CommitNowAllowingStateLoss()
        {
            Seal();
            // Off the main thread this hands the transaction to it and waits; AndroidX throws
            // there instead.
            if (global::Device.Device.Main.IsCurrent)
                Run();
            else
                global::Device.Device.Main.Invoke(Run);
        }

        void Seal()
        {
            if (committed)
                throw new Java.Lang.IllegalStateException("commit already called");
            committed = true;
        }

        internal void Run()
        {
            foreach (var op in ops)
                op();
        }
    }
}
