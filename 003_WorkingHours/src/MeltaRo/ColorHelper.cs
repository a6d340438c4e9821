/*
 * Converts between hex color strings, System.Drawing.Color and Android.Graphics.Color, and judges
 * whether a color is dark. FromHex reads 3, 4, 6 or 8 hex digits into ARGB using ToHex and ToHexD.
 * IsValidColor accepts the same lengths, but it also rejects non-hex characters, which FromHex
 * reads as 0. Every IsDarkColor overload ends in the byte overload, and the platform conversions
 * pass the packed ARGB int across.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Graphics;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;
using Color = Android.Graphics.Color;
using Point = Android.Graphics.Point;
using Typeface = Android.Graphics.Typeface;
using Orientation = Android.Widget.Orientation;

namespace MeltaRo
{
    internal static class ColorHelper
    {
        ///<inheritdoc cref="System.Drawing.Color.FromArgb(int, int, int, int)"/>
        public static System.Drawing.Color FromHex(this string hex)
        {
            // A null string throws here. A string shorter than 3 characters gives opaque black, as
            // does any length after the optional '#' other than 3, 4, 6 or 8.
            if (hex.Length < 3)
                return System.Drawing.Color.Black;
            int offset = hex[0] == '#' ? 1 : 0;
            switch (hex.Length - offset)
            {
                case 3:
                    {
                        // Short forms double each digit through ToHexD, so "#F80" gives R=0xFF,
                        // G=0x88, B=0x00. Three-argument FromArgb makes the result opaque.
                        int r = ToHexD(hex[offset++]);
                        int g = ToHexD(hex[offset++]);
                        int b = ToHexD(hex[offset]);
                        return System.Drawing.Color.FromArgb(r, g, b);
                    }
                case 4:
                    {
                        // The 4-digit form puts alpha first (ARGB), so "8F00" is red at alpha
                        // 0x88.
                        int a = ToHexD(hex[offset++]);
                        int r = ToHexD(hex[offset++]);
                        int g = ToHexD(hex[offset++]);
                        int b = ToHexD(hex[offset]);
                        return System.Drawing.Color.FromArgb(a, r, g, b);
                    }
                case 6:
                    {
                        // Each channel is the high digit shifted left 4 bits, OR the low digit:
                        // "3c" gives 3 << 4 | 12 = 60.
                        int r = ToHex(hex[offset++]) << 4 | ToHex(hex[offset++]);
                        int g = ToHex(hex[offset++]) << 4 | ToHex(hex[offset++]);
                        int b = ToHex(hex[offset++]) << 4 | ToHex(hex[offset]);
                        return System.Drawing.Color.FromArgb(r, g, b);
                    }

                case 8:
                    {
                        // The 8-digit form is also ARGB, matching ToHex with alpha, so "#80FF0000"
                        // is half-transparent red.
                        int a = ToHex(hex[offset++]) << 4 | ToHex(hex[offset++]);
                        int r = ToHex(hex[offset++]) << 4 | ToHex(hex[offset++]);
                        int g = ToHex(hex[offset++]) << 4 | ToHex(hex[offset++]);
                        int b = ToHex(hex[offset++]) << 4 | ToHex(hex[offset]);
                        return System.Drawing.Color.FromArgb(a, r, g, b);
                    }
                default:
                    return System.Drawing.Color.Black;
            }
        }

        ///<returns>6 -> 0x66.</returns>
        private static int ToHexD(char c)
        {
            // Repeating the digit in both nibbles maps 0..15 evenly onto 0..255 in steps of 17.
            int b = ToHex(c);
            return b << 4 | b;
        }

        ///<returns>d -> 13.</returns>
        private static int ToHex(char c)
        {
            ushort cc = c;

            if (cc >= '0' && cc <= '9')
                return cc - '0';

            // convert to lowercase:
            cc |= 0x20;

            // Setting bit 0x20 turns ASCII 'A'..'F' into 'a'..'f', so 'D' (0x44) becomes 'd'
            // (0x64) and gives 13. Any character outside 0-9, a-f and A-F returns 0 instead of
            // failing.
            if (cc >= 'a' && cc <= 'f')
                return cc - 'a' + 10;

            return 0;
        }

        ///<returns>Whether the string represents a valid color code (<see langword="not"/> a valid color name).</returns>
        public static bool IsValidColor(string hex)
        {
            // A null string gives an empty span here and so returns false. Only one leading '#' is
            // stripped.
            var span = hex.AsSpan();

            if (span.Length > 0 && span[0] == '#')
                span = span[1..];

            // Accepts the lengths FromHex understands. Parsing as uint rejects any non-hex
            // character, and 8 digits always fit.
            return span.Length is 3 or 4 or 6 or 8
                && uint.TryParse(span, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out _);
        }

        ///<inheritdoc cref="IsDarkColor(System.Drawing.Color)"/>
        public static bool IsDarkColor(string color)
        {
            return IsDarkColor(FromHex(color));
        }

        /// <returns>
        /// Whether the provided color is unambiguously considered dark.
        /// Transparent colors are considered dark.
        /// <br/>
        /// See: <see href="https://github.com/material-components/material-components-android/blob/master/lib/java/com/google/android/material/color/utilities/Contrast.java"/>
        /// and search for the function <c>whiteContrast</c>.
        /// </returns>
        public static bool IsDarkColor(this System.Drawing.Color color)
        {
            return IsDarkColor(color.A, color.R, color.G, color.B);
        }

        /// <inheritdoc cref="IsDarkColor(System.Drawing.Color)"/>
        public static bool IsDarkColor(byte a, byte r, byte g, byte b)
        {
            // Alpha is a byte, so a < 0.1 holds only for fully transparent colors. Otherwise the
            // channels are weighted with the Rec. 709 luma coefficients, whose sum is at most 255.
            // Gray 128 counts as dark and gray 160 does not; pure red (about 54) is dark and pure
            // green (about 182) is not.
            return a < 0.1 || ((0.2126 * r + 0.7152 * g + 0.0722 * b) < 154);
        }

        ///<returns>A (mostly) random color.</returns>
        public static System.Drawing.Color GetRandomColor()
        {
            // The upper bound 256 is exclusive, so each channel spans 0..255, and alpha is always
            // 255.
            return System.Drawing.Color.FromArgb(
                Tools.Random.Next(0, 256),
                Tools.Random.Next(0, 256),
                Tools.Random.Next(0, 256)
            );
        }

        ///<returns>CSS-style hexadecimal color representation of the current color.</returns>
        public static string ToHex(this System.Drawing.Color c, bool withAlpha = false)
        {
            // ToArgb packs 0xAARRGGBB, and X8 prints all eight digits even for negative values.
            // Masking drops alpha, so opaque red gives "#FFFF0000" with alpha or "#FF0000"
            // without.
            return withAlpha
                ? $"#{c.ToArgb():X8}"
                : $"#{c.ToArgb() & 0x00FFFFFF:X6}";
        }

        /// <summary>
        /// Converts a platform color to a System.Color.
        /// </summary>
        /// <returns>The converted platform color as a System.Color.</returns>
        public static System.Drawing.Color ToSystemColor(this Android.Graphics.Color color)
        {
            return System.Drawing.Color.FromArgb(color.ToArgb());
        }

        /// <summary>
        /// Converts a System.Color to an Android color.
        /// </summary>
        /// <returns>The converted System.Color as a PlatformColor.</returns>
        public static Android.Graphics.Color ToPlatformColor(this System.Drawing.Color color)
        {
            return new(color.ToArgb());
        }

        /// <summary>
        /// Converts a color to a ColorStateList.
        /// </summary>
        /// <returns>A ColorStateList containing the converted color.</returns>
        public static ColorStateList ToColorStateList(this Android.Graphics.Color color)
        {
            return ColorStateList.ValueOf(color);
        }

        /// <returns>Whether the provided color is unambiguously considered dark.</returns>
        public static bool IsDarkColor(this Android.Graphics.Color color)
        {
            return IsDarkColor(color.A, color.R, color.G, color.B);
        }

        public static Android.Graphics.Color WithAlpha(this Android.Graphics.Color c, byte alpha)
        {
            // Replaces only the alpha byte and keeps RGB; the Android color is passed to
            // ColorUtils in its int form.
            return new Android.Graphics.Color(ColorUtils.SetAlphaComponent(c, alpha));
        }
    }
}
