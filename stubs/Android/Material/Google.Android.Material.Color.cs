// Stands in for Material's colour utilities (Google.Android.Material.Color): theme colours looked
// up through the context's theme (its style and the style's parents in the app's resources),
// colour roles by tone (CIELAB lightness, the tone of Material's HCT), and dynamic colour, which
// needs Android 12 and so is unavailable on this device.
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;

namespace Google.Android.Material.Color
{
    public static class DynamicColors
    {
        public static bool IsDynamicColorAvailable => false;

        /// <summary>Applies the wallpaper's colours to every activity where dynamic colour is available: nowhere here.</summary>
        public static void ApplyToActivitiesIfAvailable(Application application)
        {
        }
    }

    public sealed class ColorRoles(int accent, int onAccent, int accentContainer, int onAccentContainer)
    {
        public int Accent { get; } = accent;
        public int OnAccent { get; } = onAccent;
        public int AccentContainer { get; } = accentContainer;
        public int OnAccentContainer { get; } = onAccentContainer;
    }

    public static class MaterialColors
    {
        /// <summary>The theme's colour for the attribute, or the default when the theme has none.</summary>
        public static int GetColor(Context context, int colorAttributeResId, int defaultValue) => Resolve(context, colorAttributeResId) ?? defaultValue;

        public static ColorStateList GetColorStateListOrNull(Context context, int colorAttributeResId)
            => Resolve(context, colorAttributeResId) is int color ? ColorStateList.ValueOf(new global::Android.Graphics.Color(color)) : null;

        /// <summary>The colour at Material's tones: accent 40 / on-accent 100 / container 90 / on-container 10 on a light theme, 80 / 20 / 30 / 90 on a dark one.</summary>
        public static ColorRoles GetColorRoles(int color, bool isLightTheme) => isLightTheme
            ? new(Tone(color, 40), Tone(color, 100), Tone(color, 90), Tone(color, 10))
            : new(Tone(color, 80), Tone(color, 20), Tone(color, 30), Tone(color, 90));

        /// <summary>The colour with the CIELAB lightness of the tone, its hue kept and its chroma reduced until it fits sRGB.</summary>
        static int Tone(int argb, double tone)
        {
            static double Lin(int c) => c / 255.0 is var v && v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
            static double F(double t) => t > 216 / 24389.0 ? Math.Cbrt(t) : (24389 / 27.0 * t + 16) / 116;
            static double Fi(double t) => t * t * t > 216 / 24389.0 ? t * t * t : (116 * t - 16) / (24389 / 27.0);
            static double Gam(double v) => v <= 0.0031308 ? 12.92 * v : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;
            double r = Lin(argb >> 16 & 255), g = Lin(argb >> 8 & 255), b = Lin(argb & 255);
            double fx = F((0.4124 * r + 0.3576 * g + 0.1805 * b) / 0.95047), fy = F(0.2126 * r + 0.7152 * g + 0.0722 * b), fz = F((0.0193 * r + 0.1192 * g + 0.9505 * b) / 1.08883);
            double a = 500 * (fx - fy), bb = 200 * (fy - fz);
            for (double k = 1; ; k -= 0.02)
            {
                double y = (tone + 16) / 116, x = y + a * k / 500, z = y - bb * k / 200;
                double X = Fi(x) * 0.95047, Y = Fi(y), Z = Fi(z) * 1.08883;
                double[] rgb = [3.2406 * X - 1.5372 * Y - 0.4986 * Z, -0.9689 * X + 1.8758 * Y + 0.0415 * Z, 0.0557 * X - 0.2040 * Y + 1.0570 * Z];
                if (k <= 0 || rgb.All(c => c >= -1e-4 && c <= 1.0001))
                    return unchecked((int)0xFF000000) | rgb.Aggregate(0, (acc, c) => acc << 8 | (int)Math.Round(Math.Clamp(Gam(Math.Clamp(c, 0, 1)), 0, 1) * 255));
            }
        }

        /// <summary>The attribute's colour in the context's theme: the theme style's items, then its parents'.</summary>
        static int? Resolve(Context context, int attr)
        {
            var table = global::Device.Device.Resources;
            string name = table.Name(attr);
            for (var style = Style(context); style != null && name != null; style = Parent(style))
            {
                var item = style.Elements("item").FirstOrDefault(i => (string)i.Attribute("name") is { } n && n[(n.IndexOf(':') + 1)..] == name);
                if (item == null)
                    continue;
                var value = item.Value.Trim();
                if (value.StartsWith('?'))
                    return Resolve(context, table.Id(value));
                while (value.StartsWith('@') && table.Value(table.Id(value)) is { } target)
                    value = target.Value.Trim();
                return value.StartsWith('#') ? global::Android.Graphics.Color.ParseColor(value) : null;
            }
            return null;
        }

        /// <summary>The theme style of the context: a themed wrapper's, else the application's from its manifest attribute.</summary>
        static XElement Style(Context context)
        {
            for (var c = context; c != null; c = (c as ContextWrapper)?.BaseContext)
                if (c is ContextThemeWrapper { ThemeResId: not 0 } themed)
                    return StyleNamed(global::Device.Device.Resources.Name(themed.ThemeResId));
            var theme = global::Device.Device.ApplicationDeclaration?.Theme;
            return theme == null ? null : StyleNamed(theme[(theme.IndexOf('/') + 1)..]);
        }

        /// <summary>A style of the app's resources, by its name or its Resource field name.</summary>
        static XElement StyleNamed(string name) => name == null ? null : global::Device.Device.Resources.Value("style", name);

        static XElement Parent(XElement style)
        {
            var parent = (string)style.Attribute("parent");
            var name = (string)style.Attribute("name");
            if (parent == null && name.Contains('.'))
                parent = name[..name.LastIndexOf('.')];
            return string.IsNullOrEmpty(parent) ? null : StyleNamed(parent[(parent.IndexOf('/') + 1)..]);
        }
    }
}
