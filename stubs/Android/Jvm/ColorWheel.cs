// Stands in for the Kotlin classes of the bound colour-wheel library (com.fenlario.colorwheel):
// ColorWheel, an HSV wheel of full brightness (a touch picks hue by the angle around the centre
// and saturation by the distance from it), and GradientSeekBar, a bar from a start to an end
// colour whose offset (0..1) picks the colour between them.
using Kotlin.Jvm.Functions;

namespace Device.Jvm
{
    sealed class ColorWheel : JavaView
    {
        float hue, saturation;

        int Rgb => HsvToRgb(hue, saturation, 1);

        protected internal override object Call(string member, object[] a)
        {
            switch (member)
            {
                case "getRgb.()I":
                    return Rgb;
                case "setRgb.(I)V":
                    SetRgb((int)a[0]);
                    return null;
                case "setRgb.(III)V":
                    SetRgb(unchecked((int)0xFF000000) | (int)a[0] << 16 | (int)a[1] << 8 | (int)a[2]);
                    return null;
                case "getInterceptTouchEvent.()Z" when !fields.ContainsKey("InterceptTouchEvent"):
                    return true;
                default:
                    return base.Call(member, a);
            }
        }

        void SetRgb(int rgb)
        {
            float r = (rgb >> 16 & 255) / 255f, g = (rgb >> 8 & 255) / 255f, b = (rgb & 255) / 255f;
            float max = Math.Max(r, Math.Max(g, b)), d = max - Math.Min(r, Math.Min(g, b));
            saturation = max == 0 ? 0 : d / max;
            hue = d == 0 ? 0 : 60 * (max == r ? (g - b) / d + (g < b ? 6 : 0) : max == g ? (b - r) / d + 2 : (r - g) / d + 4);
            Changed();
        }

        protected override void OnTouch(float x, float y, int width, int height)
        {
            float dx = x - width / 2f, dy = height / 2f - y, radius = Math.Min(width, height) / 2f;
            hue = (float)((Math.Atan2(dy, dx) * 180 / Math.PI + 360) % 360);
            saturation = radius > 0 ? Math.Min(1, MathF.Sqrt(dx * dx + dy * dy) / radius) : 0;
            Changed();
        }

        void Changed() => (fields.GetValueOrDefault("ColorChangeListener") as IFunction1)?.Invoke(new Java.Lang.Integer(Rgb));

        internal static int HsvToRgb(float h, float s, float v)
        {
            float c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
            var (r, g, b) = (int)(h / 60) switch { 0 => (c, x, 0f), 1 => (x, c, 0f), 2 => (0f, c, x), 3 => (0f, x, c), 4 => (x, 0f, c), _ => (c, 0f, x) };
            return unchecked((int)0xFF000000) | (int)MathF.Round((r + m) * 255) << 16 | (int)MathF.Round((g + m) * 255) << 8 | (int)MathF.Round((b + m) * 255);
        }
    }

    sealed class GradientSeekBar : JavaView
    {
        int startColor = unchecked((int)0xFF000000), endColor = -1;
        float offset;

        /// <summary>The colour at the offset, each channel (alpha too) between start and end.</summary>
        int Argb
        {
            get
            {
                int argb = 0;
                for (int shift = 0; shift < 32; shift += 8)
                {
                    int s = startColor >> shift & 255, e = endColor >> shift & 255;
                    argb |= (int)MathF.Round(s + (e - s) * offset) << shift;
                }
                return argb;
            }
        }

        protected internal override object Call(string member, object[] a)
        {
            switch (member)
            {
                case "getArgb.()I":
                    return Argb;
                case "getOffset.()F":
                    return offset;
                case "setOffset.(F)V":
                    SetOffset((float)a[0]);
                    return null;
                case "setBlackToColor.(I)V":
                    (startColor, endColor) = (unchecked((int)0xFF000000), (int)a[0]);
                    Changed();
                    return null;
                default:
                    return base.Call(member, a);
            }
        }

        void SetOffset(float value)
        {
            offset = Math.Clamp(value, 0, 1);
            Changed();
        }

        protected override void OnTouch(float x, float y, int width, int height) => SetOffset(width > 0 ? x / width : 0);

        void Changed() => (fields.GetValueOrDefault("ColorChangeListener") as IFunction2)?.Invoke(new Java.Lang.Float(offset), new Java.Lang.Integer(Argb));
    }
}
