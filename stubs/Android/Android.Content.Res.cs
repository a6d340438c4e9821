// Stands in for Android.Content.Res: the app's resources (answered from the device's resource
// table), the device's configuration and screen metrics, and colour state lists.
using System.Globalization;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>The app's resources, answered from the device's resource table.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new();

        /// <summary>The device's screen: 1080 x 2400 pixels at 420 dpi.</summary>
        public virtual DisplayMetrics DisplayMetrics { get; } = new()
        {
            Density = 2.625f, DensityDpi = 420, ScaledDensity = 2.625f, WidthPixels = 1080, HeightPixels = 2400, Xdpi = 420, Ydpi = 420,
        };

        public virtual Configuration Configuration { get; } = new();

        public string GetString(int id) => Android.Resource.Texts.TryGetValue(id, out var text) ? text : global::Device.Device.Resources.GetString(id);

        public string GetString(int id, params object[] formatArgs) => global::Device.JavaFormat.Format(GetString(id), formatArgs);

        public string[] GetStringArray(int id) => global::Device.Device.Resources.GetStringArray(id);

        /// <summary>The id of a named resource, 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => global::Device.Device.Resources.Id(defType, name);

        /// <summary>A dimen value in pixels.</summary>
        public float GetDimension(int id) => Dimension(Value(id, "Dimension"));

        public int GetDimensionPixelSize(int id)
        {
            var v = GetDimension(id);
            return v == 0 ? 0 : Math.Max(1, (int)(v + .5f));
        }

        public Color GetColor(int id, Theme theme) => Color.ParseColor(Value(id, "Color"));

        /// <summary>A drawable resource: a colour, or the file's drawable by its root element.</summary>
        public Drawable GetDrawable(int id, Theme theme)
        {
            var table = global::Device.Device.Resources;
            if (table.TypeOf(id) == "color")
                return new ColorDrawable(GetColor(id, theme));
            var file = File(id) ?? throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
            var kind = file.EndsWith(".xml") ? System.Xml.Linq.XDocument.Load(file).Root!.Name.LocalName : "bitmap";
            return kind == "animated-vector" ? new AnimatedVectorDrawable() : new ResourceDrawable(id, kind);
        }

        public Theme NewTheme() => new();

        /// <summary>The file of a file resource (a framework layout's stand-in copy), following an alias (&lt;item type="layout"&gt;@layout/x&lt;/item&gt;).</summary>
        internal static string File(int id)
        {
            var table = global::Device.Device.Resources;
            if (Android.Resource.Layouts.TryGetValue(id, out var framework))
                id = table.Id("layout", framework);
            return table.FilePath(id) ?? (table.Value(id)?.Value is { } alias && alias.StartsWith('@') ? table.FilePath(table.Id(alias)) : null);
        }

        string Value(int id, string kind)
        {
            var table = global::Device.Device.Resources;
            var e = table.Value(id) ?? throw new NotFoundException(kind + " resource ID #0x" + id.ToString("x"));
            return table.Text(e);
        }

        /// <summary>A dimension as written in a resource ("16dp", "14sp", "2px", "@dimen/x") in pixels.</summary>
        internal float Dimension(string value)
        {
            if (value.StartsWith('@'))
                return GetDimension(global::Device.Device.Resources.Id(value));
            int i = value.Length;
            while (i > 0 && char.IsLetter(value[i - 1]))
                i--;
            var unit = value[i..] switch
            {
                "dp" or "dip" => ComplexUnitType.Dip, "sp" => ComplexUnitType.Sp, "pt" => ComplexUnitType.Pt,
                "in" => ComplexUnitType.In, "mm" => ComplexUnitType.Mm, _ => ComplexUnitType.Px,
            };
            return TypedValue.ApplyDimension(unit, float.Parse(value[..i], CultureInfo.InvariantCulture), DisplayMetrics);
        }

        public sealed class Theme : Java.Lang.Object
        {
            internal Theme() { }
        }

        public class NotFoundException(string message) : Exception(message);
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3,
    }

    [Flags]
    public enum UiMode
    {
        NightUndefined = 0,
        NightNo = 16,
        NightYes = 32,
        NightMask = 48,
        TypeNormal = 1,
        TypeMask = 15,
    }

    /// <summary>The device's configuration: a phone held upright, in the light theme.</summary>
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public UiMode UiMode { get; set; } = UiMode.NightNo | UiMode.TypeNormal;
    }

    /// <summary>Colours by view state; this device's views show their default colour.</summary>
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        internal int[][] States { get; }
        internal int[] Colors { get; }

        /// <summary>The colour for the empty state: the entry with no state, else the first.</summary>
        public int DefaultColor => Colors[Math.Max(0, Array.FindIndex(States, s => s.Length == 0))];

        public static ColorStateList ValueOf(Color color) => new([[]], [color]);

        public override string ToString() => new Color(DefaultColor).ToString();
    }
}
