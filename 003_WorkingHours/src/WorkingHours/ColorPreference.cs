/*
 * Shows the chosen accent color as a small filled button in a settings row and lets the user
 * change it through a color dialog. The stored value is a hex string that maps to one of the app
 * themes in Colors. Binding resolves that theme's primary color to paint the button. Clicking
 * opens the dialog under the tag "color", and OnAttached finds it again by that tag, so a
 * selection still reaches this preference after the screen is rebuilt.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Core.Graphics;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Google.Android.Material.Button;
using Google.Android.Material.Color;
using MeltaRo;
using ColorHelper = MeltaRo.ColorHelper;

namespace WorkingHours;

/// <summary>
/// Preference for an app accent color, displayed as a <see cref="MaterialButton"/>.
/// </summary>
[Register("workinghours.ColorPreference")]
sealed class ColorPreference : Preference, IOnColorSelectedListener
{
   /// <summary>
   /// Creates a new instance of <see cref="ColorPreference"/>
   /// </summary>
   public ColorPreference(Context context, IAttributeSet attrs) : base(context, attrs)
   {
      // Places the color button layout in the widget area of the preference row.
      this.WidgetLayoutResource = Resource.Layout.colorPickerLayout;
   }

   /// <inheritdoc />
   public override void OnBindViewHolder(PreferenceViewHolder? holder)
   {
      base.OnBindViewHolder(holder);

      var colorButton = holder!.FindViewById(Resource.Id.icon) as MaterialButton;
      // Upper-cases the key before lookup, so "#3151d3" finds the Blue theme. A null or unknown
      // value falls back to Purple.
      int themeId = Settings.AccentColor is not null && Colors.TryGetValue(Settings.AccentColor.ToUpper(), out int result)
          ? result
          : Resource.Style.AppTheme_Purple;

      // Reads colorPrimary through a wrapper with the selected theme applied, so the preview shows
      // that theme's color rather than the active one. The result is 0 if the attribute is
      // missing.
      int accentColor = MaterialColors.GetColor(
      new ContextThemeWrapper(colorButton!.Context, themeId),
      Resource.Attribute.colorPrimary, 0);
      // The button is only a preview, so clicks and focus go to the preference row.
      colorButton.Focusable = colorButton.Clickable = colorButton.Enabled = false;
      colorButton.BackgroundTintList = new Android.Graphics.Color(accentColor).ToColorStateList();
      // The outline is the accent color blended 25% toward black.
      colorButton.StrokeColor = new Android.Graphics.Color(
            ColorUtils.BlendARGB(accentColor, System.Drawing.Color.Black.ToArgb(), 0.25f))
              .ToColorStateList();
   }

   /// <inheritdoc />
   public void OnColorSelected(string? newColor, string? key, bool amoledChanged)
   {
      // A change listener can veto the value. Only an accepted value is stored, and the row is
      // then rebound.
      if (this.CallChangeListener(newColor))
      {
         this.PersistString(newColor);
         this.NotifyChanged();
      }
   }

   /// <summary>
   /// Available color themes.
   /// </summary>
   public static Dictionary<string, int> Colors = new()
   {
      ["#3151D3"] = Resource.Style.AppTheme_Blue,
      ["#006397"] = Resource.Style.AppTheme_LightBlue,
      ["#006874"] = Resource.Style.AppTheme_Teal,
      ["#006C47"] = Resource.Style.AppTheme_Green,
      ["#426900"] = Resource.Style.AppTheme_Olive,
      ["#7E5700"] = Resource.Style.AppTheme_Yellow,
      ["#BD0B1D"] = Resource.Style.AppTheme_Red,
      ["#B4007D"] = Resource.Style.AppTheme_Rose,
      ["#9027C3"] = Resource.Style.AppTheme_Purple,
      ["#000000"] = Resource.Style.AppTheme_Classic,
   };

   protected override void OnClick()
   {
      base.OnClick();

      // open color chooser dialog
      var dialog = ColorDialog.NewInstance("accent", Settings.AccentColor);
      dialog.SetOnColorSelectedListener(this);
      Tools.ShowAllowStateLoss(dialog, (Context as FragmentActivity)!.SupportFragmentManager, "color");
   }

   /// <inheritdoc />
   public override void OnAttached()
   {
      base.OnAttached();

      // re-register listener when the preference is (re-)attached to the view hierarchy
      var dialog = (Context as FragmentActivity)!.SupportFragmentManager.FindFragmentByTag("color") as ColorDialog;
      // Reconnects a dialog that survived recreation to this instance.
      dialog?.SetOnColorSelectedListener(this);
   }
}
