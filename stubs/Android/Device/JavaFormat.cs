// Java's String.format, which Android's getString(id, args) uses: %s %d %f %x %c %b %% %n with
// argument indexes (%1$s), flags, width and precision.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Device
{
    public static partial class JavaFormat
    {
        [GeneratedRegex(@"%(\d+\$)?([-#+ 0,(]*)(\d+)?(\.\d+)?([a-zA-Z%])")]
        private static partial Regex Spec();

        public static string Format(string format, params object[] args)
        {
            int next = 0;
            return Spec().Replace(format, m =>
            {
                char conversion = m.Groups[5].Value[0];
                if (conversion == '%') return "%";
                if (conversion == 'n') return "\n";
                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value.TrimEnd('$')) - 1 : next++;
                var arg = index < args.Length ? args[index] : throw new FormatException("Missing format argument for " + m.Value);
                string flags = m.Groups[2].Value;
                int precision = m.Groups[4].Success ? int.Parse(m.Groups[4].Value[1..]) : -1;
                // A negative int in %x prints as sixteen hex digits here (-1 gives sixteen f's),
                // where Java gives eight.
                string text = conversion switch
                {
                    'd' => Convert.ToInt64(Unwrap(arg), CultureInfo.InvariantCulture).ToString(flags.Contains(',') ? "N0" : "D", CultureInfo.CurrentCulture),
                    'f' => Convert.ToDouble(Unwrap(arg), CultureInfo.InvariantCulture).ToString((flags.Contains(',') ? "N" : "F") + (precision < 0 ? 6 : precision), CultureInfo.CurrentCulture),
                    'x' or 'X' => Convert.ToInt64(Unwrap(arg), CultureInfo.InvariantCulture).ToString(conversion.ToString()),
                    'c' => Convert.ToChar(Unwrap(arg)).ToString(),
                    'b' or 'B' => (arg is bool b ? b : arg != null).ToString().ToLowerInvariant(),
                    'S' => (arg?.ToString() ?? "null").ToUpperInvariant(),
                    _ => arg?.ToString() ?? "null",
                };
                if (precision >= 0 && conversion is 's' or 'S' && text.Length > precision)
                    text = text[..precision];
                if (m.Groups[3].Success)
                {
                    int width = int.Parse(m.Groups[3].Value);
                    // Zeros go before a minus sign here (%05d of -5 gives "000-5"), where Java
                    // gives "-0005".
                    text = flags.Contains('-') ? text.PadRight(width) : text.PadLeft(width, flags.Contains('0') ? '0' : ' ');
                }
                return text;
            });
        }

        static object Unwrap(object arg) => arg is Java.Lang.Object o && arg is not IConvertible ? o.ToString() : arg;
    }
}
