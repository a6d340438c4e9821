// Stands in for Material's buttons (Google.Android.Material.Button): a button with an icon and a
// stroke that can be checkable (a click toggles it, raising CheckedChange), and the toggle group
// of such buttons (app:singleSelection, app:selectionRequired, app:checkedButton).
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.LayoutInflater;

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        bool isChecked;

        public MaterialButton(Context context) : this(context, null)
        {
        }

        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Checkable = attrs?.GetAttributeBooleanValue(AndroidNs, "checkable", false) ?? false;
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checkable { get; set; }
        public Drawable Icon { get; set; }
        public ColorStateList StrokeColor { get; set; }
        /// <summary>In pixels.</summary>
        public int CornerRadius { get; set; }
        public int IconPadding { get; set; }

        /// <summary>Only a checkable button takes a check; a change raises CheckedChange.</summary>
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (!Checkable || !Enabled || isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, value));
            }
        }

        public void SetIconResource(int iconResourceId) => Icon = iconResourceId == 0 ? null : Resources.GetDrawable(iconResourceId, null);

        public void Toggle() => Checked = !Checked;

        /// <summary>A click toggles a checkable button, unless its group needs it to stay checked.</summary>
        public override bool PerformClick()
        {
            if (Checkable && !(Checked && Parent is MaterialButtonToggleGroup { SingleSelection: true, SelectionRequired: true }))
                Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs(MaterialButton p0, bool p1) : EventArgs
        {
            public MaterialButton P0 { get; } = p0;
            public bool P1 { get; } = p1;
        }
    }

    public class MaterialButtonToggleGroup : LinearLayout
    {
        readonly int checkedButton;

        public MaterialButtonToggleGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SingleSelection = attrs?.GetAttributeBooleanValue(AppNs, "singleSelection", false) ?? false;
            SelectionRequired = attrs?.GetAttributeBooleanValue(AppNs, "selectionRequired", false) ?? false;
            checkedButton = attrs?.GetAttributeResourceValue(AppNs, "checkedButton", -1) ?? -1;
        }

        public bool SingleSelection { get; set; }
        public bool SelectionRequired { get; set; }

        IEnumerable<MaterialButton> Buttons => Enumerable.Range(0, ChildCount).Select(GetChildAt).OfType<MaterialButton>();

        /// <summary>The checked button's id (the first's without single selection), -1 (View.NoId) when none is.</summary>
        public int CheckedButtonId => Buttons.FirstOrDefault(b => b.Checked)?.Id ?? -1;

        public void Check(int id)
        {
            if (FindViewById(id) is MaterialButton button)
                button.Checked = true;
        }

        /// <summary>A button added to the group is checkable; with single selection, checking one unchecks the others.</summary>
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is not MaterialButton button)
                return;
            button.Checkable = true;
            button.CheckedChange += (_, e) =>
            {
                if (e.P1 && SingleSelection)
                    foreach (var other in Buttons.Where(b => b != button))
                        other.Checked = false;
            };
            if (button.Id == checkedButton)
                button.Checked = true;
        }
    }
}
