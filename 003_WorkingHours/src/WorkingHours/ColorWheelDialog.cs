/*
 * Lets the user pick a colour on a wheel and darken it with a black-to-colour gradient bar, then
 * returns the result as a hex string. NewInstance stores the title and starting colour in
 * Arguments, so they survive recreation. OnCreate reads them back before OnCreateDialog uses them.
 * The result goes to the listener, which is either set with SetOnColorSelectedListener or taken
 * from the host context in OnAttach.
 */
using System;
using Google.Android.Material.Dialog;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.Widget;
using FenlaRio.ColorWheelLib;
using AndroidX.CardView.Widget;
using Android.Graphics;
using FenlaRio.ColorWheelLib.GradientSeekBars;
using static WorkingHours.ColorDialog;
using AndroidX.AppCompat.App;
using MeltaRo;

namespace WorkingHours
{
    public class ColorWheelDialog : AndroidX.Fragment.App.DialogFragment
    {
        private IOnColorSelectedListener colorSelectedListener;
        private const string TITLE_RESOURCE_ID = "title_id";
        private const string SELECTED_COLOR_KEY = "selected_color";
        private int titleId;
        private string selectedColorValue;

        public static ColorWheelDialog NewInstance(string selectedColorValue, int titleResourceId)
        {
            ColorWheelDialog customDialog = new ColorWheelDialog();
            Bundle arguments = new Bundle(2);
            arguments.PutInt(TITLE_RESOURCE_ID, titleResourceId);
            arguments.PutString(SELECTED_COLOR_KEY, selectedColorValue);
            customDialog.Arguments = arguments;

            return customDialog;
        }

        /// <summary>
        /// The custom colour of a colour picker in that mode.
        /// </summary>
        public static ColorWheelDialog NewInstance(string mode, string color) => NewInstance(color, Resource.String.select_custom_color);

        public override void OnCreate(Bundle savedInstanceState )
        {
            base.OnCreate(savedInstanceState);

            this.titleId =  Arguments.GetInt(TITLE_RESOURCE_ID);
            this.selectedColorValue = Arguments.GetString(SELECTED_COLOR_KEY);
        }

        public void SetOnColorSelectedListener(IOnColorSelectedListener listener)
        {
            // A listener set here before the dialog is attached is replaced in OnAttach when the
            // host context implements the interface.
            this.colorSelectedListener = listener;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialogView = LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_color_picker, null);
            var preview = dialogView.FindViewById<CardView>(Resource.Id.previewCard);
            var seekBar = dialogView.FindViewById<GradientSeekBar>(Resource.Id.gradientSeekBar);
            var colorWheel = dialogView.FindViewById<ColorWheel>(Resource.Id.colorWheel);
            // selectedColorValue must be a string that Color.ParseColor accepts, such as #RRGGBB.
            var selectedColor = Color.ParseColor(selectedColorValue);
            colorWheel.Rgb = (int)selectedColor;
            preview.SetCardBackgroundColor((int)selectedColor);
            // The bar runs from black to the wheel's colour, so its position sets how dark the
            // result is.
            seekBar.SetBlackToColor(colorWheel.Rgb);
            var maxColor = new Color(colorWheel.Rgb);

            // The offset is the mean ratio of the starting colour to the wheel colour, taken over
            // the channels where that ratio is defined; a 0/0 channel gives NaN and drops out.
            // Suppose the wheel reports (200, 100, 0) for a start of (100, 50, 0). Red and green
            // each give 0.5, blue drops out, and the offset is 1.0 / 2 = 0.5.
            int divCount = 3;
            var rDiv = (float)selectedColor.R / (float)maxColor.R;
            var gDiv = (float)selectedColor.G / (float)maxColor.G;
            var bDiv = (float)selectedColor.B / (float)maxColor.B;

            if (float.IsNaN(rDiv))
            {
                rDiv = 0;
                divCount--;
            }
            if (float.IsNaN(gDiv))
            {
                gDiv = 0;
                divCount--;
            }
            if (float.IsNaN(bDiv))
            {
                bDiv = 0;
                divCount--;
            }

            seekBar.Offset = (rDiv + gDiv + bDiv) / divCount;
            // Turning the wheel re-bases the bar's gradient on the new colour, while moving the
            // bar only recolours the preview.
            colorWheel.SetColorChangeListener((int rgb) =>
            {
                preview.SetCardBackgroundColor(rgb);
                seekBar.SetBlackToColor(rgb);
            });
            seekBar.SetOnColorChangeListener((offset, argb) =>
            {
                preview.SetCardBackgroundColor(argb);
            });

            return new MaterialAlertDialogBuilder(Activity)
                .SetBackgroundInsetTop(0)
                .SetBackgroundInsetBottom(0)
                .SetTitle(titleId).SetView(dialogView)
                .SetNegativeButton(Resource.String.cancel, delegate {})
                .SetPositiveButton(Resource.String.ok, delegate (object s, DialogClickEventArgs e)
                {
                    // The result is the bar's colour, not the wheel's, so the darkening is kept.
                    var value = new Color(seekBar.Argb);
                    var strValue = value.ToSystemColor().ToHex(true);
                    colorSelectedListener?.OnColorSelected(strValue);
                })
                .Create();
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            if (context is IOnColorSelectedListener listener)
                this.colorSelectedListener = listener;
        }
    }
}
