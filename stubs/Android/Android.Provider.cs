// Stands in for Android.Provider's CalendarContract (the calendar provider's URIs) and
// Android.Database's cursors: a provider answers a query with a MatrixCursor of its rows.
using Android.Runtime;
using Uri = Android.Net.Uri;

namespace Android.Provider
{
    public static class CalendarContract
    {
        public static class Calendars
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://com.android.calendar/calendars");
        }

        public static class Events
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://com.android.calendar/events");
        }

        public static class Instances
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://com.android.calendar/instances/when");
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
        int Count { get; }
        bool MoveToNext();
        int GetColumnIndexOrThrow(string columnName);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over rows kept in memory.</summary>
    public class MatrixCursor(string[] columnNames) : Java.Lang.Object, ICursor
    {
        readonly List<object[]> rows = new();
        int position = -1;

        public void AddRow(params object[] columnValues) => rows.Add(columnValues);

        public int Count => rows.Count;
        public bool MoveToNext()
        {
            if (position < rows.Count)
                position++;
            return position < rows.Count;
        }

        public int GetColumnIndexOrThrow(string columnName) => Array.IndexOf(columnNames, columnName) is var i and >= 0
            ? i : throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");

        /// <summary>
        /// Android throws CursorIndexOutOfBoundsException here, a subclass of the exception this
        /// stub throws.
        /// </summary>
        object Get(int column) => position >= 0 && position < rows.Count
            ? rows[position][column] : throw new Java.Lang.IndexOutOfBoundsException("Index " + position + " requested, with a size of " + rows.Count);

        public int GetInt(int columnIndex) => Convert.ToInt32(Get(columnIndex) ?? 0);
        public long GetLong(int columnIndex) => Convert.ToInt64(Get(columnIndex) ?? 0);
        public string GetString(int columnIndex) => Get(columnIndex) is { } v ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
        public void Close() => rows.Clear();
    }
}
