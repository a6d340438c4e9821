// Stands in for Material's bottom sheets (Google.Android.Material.BottomSheet): a dialog whose
// content sits in a sheet (design_bottom_sheet) in a coordinator over a scrim (touch_outside,
// a tap on which cancels it), the sheet's behaviour (its state; hiding it cancels the dialog),
// and the dialog fragment that shows such a dialog.
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int StateExpanded = 3;
        public const int StateCollapsed = 4;
        public const int StateHidden = 5;
        public const int StateHalfExpanded = 6;

        readonly BottomSheetDialog dialog;
        int state = StateCollapsed;

        internal BottomSheetBehavior(BottomSheetDialog dialog) => this.dialog = dialog;

        /// <summary>Whether a sheet dragged down from expanded hides at once, skipping collapsed.</summary>
        public bool SkipCollapsed { get; set; }

        public int State
        {
            get => state;
            set
            {
                state = value;
                if (value == StateHidden)
                    dialog.Cancel();
            }
        }
    }

    public class BottomSheetDialog : AppCompatDialog
    {
        public BottomSheetDialog(Context context) : this(context, 0)
        {
        }

        public BottomSheetDialog(Context context, int theme) : base(context, theme) => Behavior = new BottomSheetBehavior(this);

        public BottomSheetBehavior Behavior { get; }

        public override void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, new FrameLayout(Context), false));

        /// <summary>Wraps the content as design_bottom_sheet_dialog does: container, coordinator, scrim and sheet.</summary>
        public override void SetContentView(View view)
        {
            int Id(string name) => global::Device.Device.Resources.Id("id", name) is int id and not 0 ? id : -1;
            var coordinator = new FrameLayout(Context) { Id = Id("coordinator") };
            var scrim = new View(Context) { Id = Id("touch_outside") };
            scrim.Click += (_, _) =>
            {
                if (cancelable && canceledOnTouchOutside && IsShowing)
                    Cancel();
            };
            var sheet = new FrameLayout(Context) { Id = Id("design_bottom_sheet") };
            sheet.AddView(view);
            coordinator.AddView(scrim);
            coordinator.AddView(sheet);
            var container = new FrameLayout(Context) { Id = Id("container") };
            container.AddView(coordinator);
            base.SetContentView(container);
        }
    }

    public class BottomSheetDialogFragment : DialogFragment
    {
        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new BottomSheetDialog(RequireContext());
    }
}
