// Stands in for Material's text fields (Google.Android.Material.TextField): the layout around an
// edit text (android:hint, prefix, start icon tint, app:endIconMode with its end icon), its edit
// text, and the exposed drop-down menu field whose items SetSimpleItems gives.
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.LayoutInflater;

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public const int EndIconCustom = -1;
        public const int EndIconNone = 0;
        public const int EndIconPasswordToggle = 1;
        public const int EndIconClearText = 2;
        public const int EndIconDropdownMenu = 3;

        readonly FrameLayout inputFrame;
        View.IOnClickListener endIconListener;
        int endIconMode;

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = global::Android.Widget.Orientation.Vertical;
            base.AddView(inputFrame = new FrameLayout(context), -1, new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
            Hint = Text(attrs?.GetAttributeValue(AndroidNs, "hint"));
            EndIconMode = attrs?.GetAttributeValue(AppNs, "endIconMode") switch
            {
                "custom" => EndIconCustom, "password_toggle" => EndIconPasswordToggle, "clear_text" => EndIconClearText, "dropdown_menu" => EndIconDropdownMenu, _ => EndIconNone,
            };
        }

        /// <summary>The edit text the layout holds (in its input frame).</summary>
        public EditText EditText { get; private set; }
        public string Hint { get; set; }
        public string PrefixText { get; set; }
        public ColorStateList StartIconTintList { get; private set; }

        public int EndIconMode
        {
            get => endIconMode;
            set
            {
                endIconMode = value;
                EndIconVisible = value != EndIconNone;
            }
        }

        public bool EndIconVisible { get; set; }

        /// <summary>An edit text goes into the input frame; other children are laid out as usual.</summary>
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            if (child is not EditText editText)
            {
                base.AddView(child, index, @params);
                return;
            }
            inputFrame.AddView(editText, -1, @params);
            EditText = editText;
        }

        public void SetStartIconTintList(ColorStateList startIconTintList) => StartIconTintList = startIconTintList;

        public void SetEndIconOnClickListener(View.IOnClickListener endIconOnClickListener) => endIconListener = endIconOnClickListener;

        /// <summary>The device's user taps the end icon: a custom one runs its listener, clear-text empties the field,
        /// a drop-down menu opens or closes the field's drop-down; false when no icon shows.</summary>
        public bool ClickEndIcon()
        {
            if (!EndIconVisible || !Enabled)
                return false;
            switch (EndIconMode)
            {
                case EndIconCustom:
                    endIconListener?.OnClick(this);
                    break;
                case EndIconClearText when EditText != null:
                    EditText.Text = "";
                    break;
                case EndIconDropdownMenu when EditText is AutoCompleteTextView field:
                    TogglePopup(field);
                    break;
            }
            return true;
        }

        internal static void TogglePopup(AutoCompleteTextView field)
        {
            if (field.IsPopupShowing)
                field.DismissDropDown();
            else
                field.ShowDropDown();
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class MaterialAutoCompleteTextView : AutoCompleteTextView
    {
        public MaterialAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs?.GetAttributeResourceValue(AppNs, "simpleItems", 0) is int items and not 0)
                SetSimpleItems(Resources.GetStringArray(items));
        }

        /// <summary>The items of the drop-down, each shown as a line of text.</summary>
        public void SetSimpleItems(string[] stringArray) => Adapter = new SimpleItems(Context, stringArray);

        /// <summary>In a drop-down menu layout a tap opens or closes the drop-down.</summary>
        public override bool PerformClick()
        {
            if (Parent?.Parent is TextInputLayout { EndIconMode: TextInputLayout.EndIconDropdownMenu } && Adapter != null)
                TextInputLayout.TogglePopup(this);
            return base.PerformClick();
        }

        sealed class SimpleItems(Context context, string[] items) : BaseAdapter, IListAdapter
        {
            public override int Count => items.Length;
            public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(items[position]);
            public override long GetItemId(int position) => position;
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = convertView as global::Android.Widget.TextView ?? new global::Google.Android.Material.TextView.MaterialTextView(context);
                view.Text = items[position];
                return view;
            }
        }
    }
}
