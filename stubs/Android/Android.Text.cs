// Stands in for Android.Text: input types, styled text (spans), text-change event data, and the key
// listeners and movement methods a text view keeps, and the 12/24-hour choice.
using System.Collections;
using Android.Graphics;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000,
    }

    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
    }

    /// <summary>Text with spans (styles, links) over ranges of it.</summary>
    public class SpannableStringBuilder : Java.Lang.Object, ICharSequence
    {
        readonly System.Text.StringBuilder text = new();
        internal readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> spans = new();

        public SpannableStringBuilder() { }
        public SpannableStringBuilder(string text) => this.text.Append(text);

        public SpannableStringBuilder Append(string text)
        {
            this.text.Append(text);
            return this;
        }

        public int Length() => text.Length;
        public char CharAt(int index) => text[index];

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
                throw new IndexOutOfBoundsException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
            spans.RemoveAll(s => s.What == what);
            spans.Add((what, start, end, flags));
        }

        public IEnumerator<char> GetEnumerator() => text.ToString().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => text.ToString();
    }

    /// <summary>What TextChanged reports: the new text and the range that changed.</summary>
    public class TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount) : EventArgs
    {
        public IEnumerable<char> Text => text;
        public int Start => start;
        public int BeforeCount => beforeCount;
        public int AfterCount => afterCount;
    }

    public class TextUtils : Java.Lang.Object
    {
        /// <summary>Where text that does not fit is cut, as the Java enum TextUtils.TruncateAt.</summary>
        public sealed class TruncateAt : Java.Lang.Object
        {
            TruncateAt(string name) => Name = name;
            public string Name { get; }
            public static TruncateAt End { get; } = new("END");
            public override string ToString() => Name;
        }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan(Color color) : Java.Lang.Object
    {
        public int ForegroundColor => color;
    }

    public class RelativeSizeSpan(float proportion) : Java.Lang.Object
    {
        public float SizeChange => proportion;
    }

    public class StyleSpan(TypefaceStyle style) : Java.Lang.Object
    {
        public TypefaceStyle Style => style;
    }

    public class URLSpan(string url) : Java.Lang.Object
    {
        public string URL => url;
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener : Android.Runtime.IJavaObject
    {
    }

    public interface IMovementMethod : Android.Runtime.IJavaObject
    {
    }

    /// <summary>A key listener that accepts the given characters.</summary>
    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        DigitsKeyListener(string accepted) => Accepted = accepted;
        public string Accepted { get; }
        public static DigitsKeyListener GetInstance(string accepted) => new(accepted);
    }

    /// <summary>Makes the links (URLSpan) of a text view's text clickable.</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new();
    }
}

namespace Android.Text.Format
{
    public class DateFormat : Java.Lang.Object
    {
        /// <summary>Whether times show in 24-hour form: the locale's choice (the device has no 12/24 setting of its own).</summary>
        public static bool Is24HourFormat(Content.Context context) => !System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains('h');
    }
}
