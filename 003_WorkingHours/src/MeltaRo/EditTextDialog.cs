/*
 * Shows a single-line text prompt with a title resource and preset text, and hands the entered
 * text to the callback when Enter or OK is pressed; Cancel closes it without calling the callback.
 * Callers use the three-argument constructor. Android restores fragments through the parameterless
 * one, which marks the instance as recreated, so it has no callback and closes itself.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using Android.Text;
using AndroidX.AppCompat.App;

namespace MeltaRo
{
    public class EditTextDialog : AndroidX.Fragment.App.DialogFragment
    {
        bool recreated = false;
        int title;
        string text;
        Action<string> callback;

        public EditTextDialog(int title, string text, Action<string> callback)
        {
            this.title = title;
            this.text = text;
            this.callback = callback;
        }

        public EditTextDialog()
        {
            this.recreated = true;
        }

        public override void SetupDialog(Dialog dialog, int style)
        {
            base.SetupDialog(dialog, style);

            // A recreated instance has no text or callback to work with, so it closes as soon as
            // its dialog is set up.
            if (this.recreated)
                this.DismissAllowingStateLoss();
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (this.recreated)
                return base.OnCreateDialog(savedInstanceState);

            EditText input = new EditText(Context) { Text = this.text, InputType = InputTypes.ClassText };
            input.RequestFocus();
            input.SelectAll();
            FrameLayout container = new FrameLayout(Context);
            // These are 24 dp and 12 dp in pixels; at a density of 2 they are 48 and 24 px.
            int horizontalPadding = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 24, Resources.DisplayMetrics);
            int verticalPadding = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 12, Resources.DisplayMetrics);
            container.SetPadding(horizontalPadding, verticalPadding, horizontalPadding, verticalPadding);
            container.AddView(input);

            input.EditorAction += (se, ev) =>
            {
                // Enter bypasses the builder's buttons, so this handler must report the text and
                // dismiss the dialog itself.
                if (Tools.EnterClicked(ev))
                {
                    this.callback.Invoke(input.Text);
                    this.DismissAllowingStateLoss();
                }
            };
            Tools.FocusTextView(input);

            return new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(Context)
                .SetTitle(title)
                .SetView(container)
                .SetNegativeButton(Android.Resource.String.Cancel, (se, ev) => { })
                .SetPositiveButton(Android.Resource.String.Ok, (se, ev) =>
                {
                    this.callback.Invoke(input.Text);
                }).Create();
        }
    }
}
