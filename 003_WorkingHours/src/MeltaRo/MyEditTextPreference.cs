/*
 * Preference that edits a string through an EditTextDialog instead of an inline field. A click
 * opens the dialog with the current text, the single-line flag, the optional length limit and
 * InputTypes. The dialog hands its result back through SetValue, which asks change listeners and
 * then stores the text as both summary and persisted value. OnSetInitialValue loads the persisted
 * string, or empty, through the same path.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Support.V4.App;
using Android.Support.V7.Preferences;

namespace MeltaRo
{
    [Register("meltaro.MyEditTextPreference")]
    public class MyEditTextPreference : Preference
    {
        private string editTextContent;
        private int? maxLength;
        private bool singleLine;

        public InputTypes InputTypes { get; set; }

        public MyEditTextPreference(Context context) : base(context)
        {
        }

        public MyEditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Only the two-argument constructor reads these layout attributes, from the null
            // namespace. singleLine is true only for the exact text "true", and maxLength stays
            // null when the attribute is missing or not an integer.
            singleLine = attrs.GetAttributeValue(null, "singleLine") == "true";
            if (int.TryParse(attrs.GetAttributeValue(null, "maxLength"), out var l))
                maxLength = l;
        }

        public MyEditTextPreference(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public MyEditTextPreference(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnClick()
        {
            base.OnClick();

            // The dialog is shown on the current activity's support fragment manager under the tag
            // "editText", allowing state loss.
            Tools.ShowAllowStateLoss(
                new EditTextDialog(Title, editTextContent, singleLine, maxLength, InputTypes, SetValue),
                (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity as FragmentActivity).SupportFragmentManager,
                "editText");
        }

        public void SetValue(string value)
        {
            // If a change listener rejects the value, nothing is stored, shown or persisted.
            if (CallChangeListener(value))
            {
                Summary = editTextContent = value;
                PersistString(value);
                NotifyChanged();
            }
        }

        protected override Java.Lang.Object OnGetDefaultValue(TypedArray a, int index)
        {
            return a.GetString(index);
        }

        /// <summary>
        /// defaultValue is ignored here; only the persisted string, or empty when none exists, is
        /// applied.
        /// </summary>
        protected override void OnSetInitialValue(Java.Lang.Object defaultValue)
        {
            SetValue(GetPersistedString(string.Empty));
        }
    }
}
