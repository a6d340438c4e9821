// Stands in for the rest of Java.Lang: the boxed values (with .NET for Android's conversions
// between them and Java.Lang.Object; a null object converts to 0), String and ICharSequence, and the exception types.
using System.Collections;
using System.Text;

namespace Java.Lang
{
    public partial class Object
    {
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator int(Object value) => value == null ? 0 : Convert.ToInt32(((IValue)value).Value);
        public static explicit operator long(Object value) => value == null ? 0 : Convert.ToInt64(((IValue)value).Value);
        public static explicit operator bool(Object value) => (bool)((IValue)value).Value;
        public static explicit operator float(Object value) => value == null ? 0 : Convert.ToSingle(((IValue)value).Value);
        public static explicit operator double(Object value) => value == null ? 0 : Convert.ToDouble(((IValue)value).Value);
        public static explicit operator string(Object value) => value?.ToString();
    }

    /// <summary>The .NET value a boxed Java value holds.</summary>
    internal interface IValue
    {
        object Value { get; }
    }

    public sealed class Integer(int value) : Object, IValue
    {
        object IValue.Value => value;
        public int IntValue() => value;
        public override string ToString() => value.ToString();
    }

    public sealed class Long(long value) : Object, IValue
    {
        object IValue.Value => value;
        public long LongValue() => value;
        public override string ToString() => value.ToString();
    }

    public sealed class Boolean(bool value) : Object, IValue
    {
        object IValue.Value => value;
        public bool BooleanValue() => value;
        public override string ToString() => value ? "true" : "false";
    }

    public sealed class Float(float value) : Object, IValue
    {
        object IValue.Value => value;
        public float FloatValue() => value;
        /// <summary>
        /// A whole number prints without a fraction here ("1"), unlike Java's Float.toString, which
        /// gives "1.0".
        /// </summary>
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Double(double value) : Object, IValue
    {
        object IValue.Value => value;
        public double DoubleValue() => value;
        /// <summary>
        /// A whole number prints as "1" here, unlike Java's Double.toString, which gives "1.0".
        /// </summary>
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public interface ICharSequence : Android.Runtime.IJavaObject, IEnumerable<char>
    {
        char CharAt(int index);
        int Length();
    }

    public sealed class String : Object, ICharSequence, IValue
    {
        readonly string value;

        public String(string value) => this.value = value;

        public String(byte[] data, string charsetName) => value = Encoding.GetEncoding(charsetName).GetString(data);

        object IValue.Value => value;
        public char CharAt(int index) => value[index];
        public int Length() => value.Length;
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => value;
    }

    public class Throwable(string message = null, System.Exception cause = null) : System.Exception(message, cause);
    public class Exception(string message = null) : Throwable(message);
    public class RuntimeException(string message = null) : Exception(message);
    public class IllegalStateException(string message = null) : RuntimeException(message);
    public class IllegalArgumentException(string message = null) : RuntimeException(message);
    public class SecurityException(string message = null) : RuntimeException(message);
    public class IndexOutOfBoundsException(string message = null) : RuntimeException(message);
}

namespace Java.Util
{
    /// <summary>Java's marker interface of event listeners.</summary>
    public interface IEventListener : Android.Runtime.IJavaObject
    {
    }
}
