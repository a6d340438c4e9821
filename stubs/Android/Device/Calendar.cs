// The device's calendar: the calendar provider (content://com.android.calendar: its calendars and
// the instances of its events in a time range, with the query's projection, selection and
// arguments applied) over the calendars and events kept in the device directory (calendar.json),
// and the phone's calendar app, where the user adds a calendar (calendar add NAME) or an event
// (event CALENDAR "TITLE" START END [allday]) and which shows an event a VIEW intent opens.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Android.Database;
using Uri = Android.Net.Uri;

namespace Device
{
    public static partial class Device
    {
        const string CalendarAuthority = "com.android.calendar";
        const string DateFormat = "yyyy-MM-dd", TimeFormat = "yyyy-MM-dd'T'HH:mm";
        static readonly int[] calendarColors = [unchecked((int)0xFF039BE5), unchecked((int)0xFF33B679), unchecked((int)0xFFE67C73), unchecked((int)0xFFF6BF26), unchecked((int)0xFF8E24AA)];

        sealed record CalendarRecord(long Id, string Name, string Account, int Color);
        sealed record EventRecord(long Id, long CalendarId, string Title, string Description, long Begin, long End, bool AllDay);
        sealed record CalendarStore(List<CalendarRecord> Calendars, List<EventRecord> Events);

        static readonly string[] calendarColumns = ["_id", "name", "calendar_displayName", "account_name", "calendar_color"];
        static readonly string[] instanceColumns = ["_id", "event_id", "calendar_id", "title", "description", "begin", "end", "allDay", "displayColor", "calendar_displayName"];

        static Dictionary<string, object> Row(string[] columns, params object[] values) => columns.Zip(values).ToDictionary(p => p.First, p => p.Second);

        static string CalendarFile => Path.Combine(Dir, "calendar.json");

        static CalendarStore LoadCalendar() => File.Exists(CalendarFile) ? JsonSerializer.Deserialize<CalendarStore>(File.ReadAllText(CalendarFile)) : new([], []);

        static void SaveCalendar(CalendarStore store) => File.WriteAllText(Path.Combine(Directory.CreateDirectory(Dir).FullName, "calendar.json"),
            JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));

        /// <summary>The calendar provider: calendars, and instances/when/BEGIN/END (the events that overlap the range).</summary>
        static ICursor QueryCalendar(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (CheckPermission("android.permission.READ_CALENDAR") != Android.Content.PM.Permission.Granted)
                throw new Java.Lang.SecurityException($"Permission Denial: reading com.android.providers.calendar.CalendarProvider2 uri {uri} requires android.permission.READ_CALENDAR");
            var store = LoadCalendar();
            var (columns, rows) = uri.PathSegments switch
            {
                ["calendars"] => (calendarColumns, store.Calendars.Select(c => Row(calendarColumns, c.Id, c.Name, c.Name, c.Account, c.Color)).ToList()),
                ["instances", "when", var from, var to] when long.TryParse(from, out var begin) && long.TryParse(to, out var end) => (instanceColumns, store.Events
                    .Where(e => e.Begin <= end && e.End >= begin).OrderBy(e => e.Begin)
                    .Join(store.Calendars, e => e.CalendarId, c => c.Id, (e, c) => Row(instanceColumns, e.Id, e.Id, c.Id, e.Title, e.Description, e.Begin, e.End, e.AllDay ? 1 : 0, c.Color, c.Name))
                    .ToList()),
                _ => throw new Java.Lang.IllegalArgumentException("Unknown URL " + uri),
            };
            foreach (var column in (projection ?? []).Concat(sortOrder?.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(1) ?? []))
                if (!columns.Contains(column))
                    throw new Java.Lang.IllegalArgumentException("Invalid column " + column);
            columns = projection ?? columns;
            var where = new Selection(selection, selectionArgs);
            rows = rows.Where(where.Matches).ToList();
            if (sortOrder?.Split(' ', StringSplitOptions.RemoveEmptyEntries) is [var by, ..] and var order)
                rows = order is [_, var dir] && dir.Equals("DESC", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderByDescending(r => r[by]).ToList() : rows.OrderBy(r => r[by]).ToList();
            var cursor = new MatrixCursor(columns);
            foreach (var row in rows)
                cursor.AddRow(columns.Select(c => row[c]).ToArray());
            return cursor;
        }

        /// <summary>A query's selection, an SQL condition over a row: comparisons (= != &lt; &lt;= &gt; &gt;=) and [NOT] IN lists of
        /// columns, literals and ? arguments, with AND, OR, NOT and parentheses.</summary>
        sealed class Selection(string selection, string[] args)
        {
            readonly List<string> tokens = Regex.Matches(selection ?? "", @"\s*('(?:[^']|'')*'|[\w.]+|<=|>=|<>|!=|==|\S)").Select(m => m.Groups[1].Value).ToList();
            Dictionary<string, object> row;
            int pos, arg;

            public bool Matches(Dictionary<string, object> row)
            {
                if (tokens.Count == 0)
                    return true;
                (this.row, pos, arg) = (row, 0, 0);
                bool result = Or();
                return pos == tokens.Count ? result : throw Error();
            }

            Exception Error() => new Java.Lang.IllegalArgumentException($"near \"{(pos < tokens.Count ? tokens[pos] : "end")}\": syntax error in \"{selection}\"");
            bool Take(string token) => pos < tokens.Count && tokens[pos].Equals(token, StringComparison.OrdinalIgnoreCase) && ++pos > 0;
            void Expect(string token) { if (!Take(token)) throw Error(); }

            // Every part is evaluated (no short cut), so the ? arguments bind in order.
            bool Or() { bool r = And(); while (Take("OR")) r |= And(); return r; }
            bool And() { bool r = Not(); while (Take("AND")) r &= Not(); return r; }
            bool Not() => Take("NOT") ? !Not() : Term();

            bool Term()
            {
                if (Take("("))
                {
                    bool r = Or();
                    Expect(")");
                    return r;
                }
                var left = Value();
                bool not = Take("NOT");
                if (Take("IN"))
                {
                    Expect("(");
                    var list = new List<object>();
                    if (!Take(")"))
                    {
                        do list.Add(Value()); while (Take(","));
                        Expect(")");
                    }
                    return list.Any(v => Compare(left, v) == 0) != not;
                }
                if (not || pos >= tokens.Count)
                    throw Error();
                var op = tokens[pos++];
                var c = Compare(left, Value());
                return op switch
                {
                    "=" or "==" => c == 0, "!=" or "<>" => c is not null and not 0,
                    "<" => c < 0, "<=" => c <= 0, ">" => c > 0, ">=" => c >= 0,
                    _ => throw Error(),
                };
            }

            object Value()
            {
                if (pos >= tokens.Count)
                    throw Error();
                var t = tokens[pos++];
                if (t == "?")
                    return arg < (args?.Length ?? 0) ? args[arg++] : throw new Java.Lang.IllegalArgumentException("Too few bind arguments for \"" + selection + "\"");
                if (t.StartsWith('\''))
                    return t[1..^1].Replace("''", "'");
                if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    return number;
                return row.TryGetValue(t, out var v) ? v : throw new Java.Lang.IllegalArgumentException("no such column: " + t);
            }

            /// <summary>Numbers (and numeric text) by value, other text by its characters; null compares to nothing.</summary>
            static int? Compare(object a, object b)
            {
                if (a == null || b == null)
                    return null;
                string x = Convert.ToString(a, CultureInfo.InvariantCulture), y = Convert.ToString(b, CultureInfo.InvariantCulture);
                return double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out var m) && double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)
                    ? m.CompareTo(n) : string.CompareOrdinal(x, y);
            }
        }

        /// <summary>The user leaves the app for the phone's calendar app and comes back: the top activity stops and resumes.</summary>
        static void InCalendarApp(Func<string> action) => Main.Invoke(() =>
        {
            if (TopRecord?.Instance is { } t)
            {
                if (t.resumed)
                    t.PerformPause();
                if (t.started)
                    t.PerformStop();
            }
            Print("calendar: " + action());
            ShowTop();
        });

        /// <summary>calendar add NAME: the user adds a calendar on the phone.</summary>
        static void AddCalendar(string verb, string name)
        {
            if (verb != "add" || string.IsNullOrWhiteSpace(name))
                throw new CommandException("calendar add NAME");
            InCalendarApp(() =>
            {
                var store = LoadCalendar();
                long id = store.Calendars.Count == 0 ? 1 : store.Calendars.Max(c => c.Id) + 1;
                store.Calendars.Add(new(id, name.Trim(), "Phone", calendarColors[(id - 1) % calendarColors.Length]));
                SaveCalendar(store);
                return $"calendar {id} \"{name.Trim()}\" added";
            });
        }

        /// <summary>event CALENDAR "TITLE" START END [allday]: the user adds an event to a calendar (by name or id); times are local,
        /// yyyy-MM-ddTHH:mm, or days (yyyy-MM-dd, the last one included) for an all-day event.</summary>
        static void AddEvent(string calendar, string rest)
        {
            var m = Regex.Match(rest ?? "", @"^(?:""(?<title>[^""]*)""|(?<title>\S+))\s+(?<start>\S+)\s+(?<end>\S+)(?<allday>\s+allday)?\s*$");
            if (!m.Success)
                throw new CommandException("event CALENDAR \"TITLE\" START END [allday]");
            bool allDay = m.Groups["allday"].Success;
            DateTime Time(string text) => DateTime.TryParseExact(text, allDay ? DateFormat : TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
                ? t : throw new CommandException($"not a {(allDay ? "day (yyyy-MM-dd)" : "time (yyyy-MM-ddTHH:mm)")}: " + text);
            DateTime start = Time(m.Groups["start"].Value), end = Time(m.Groups["end"].Value);
            if (end < start)
                throw new CommandException("the event ends before it starts");
            var store = LoadCalendar();
            var cal = store.Calendars.FirstOrDefault(c => c.Name.Equals(calendar, StringComparison.OrdinalIgnoreCase) || c.Id.ToString() == calendar)
                ?? throw new CommandException("no calendar " + calendar);
            // An all-day event runs from midnight UTC of its first day to midnight UTC after its last, as the provider keeps it.
            long Millis(DateTime t) => allDay ? new DateTimeOffset(t, TimeSpan.Zero).ToUnixTimeMilliseconds() : new DateTimeOffset(t).ToUnixTimeMilliseconds();
            InCalendarApp(() =>
            {
                long id = store.Events.Count == 0 ? 1 : store.Events.Max(e => e.Id) + 1;
                var e = new EventRecord(id, cal.Id, m.Groups["title"].Value, "", Millis(start), Millis(allDay ? end.AddDays(1) : end), allDay);
                store.Events.Add(e);
                SaveCalendar(store);
                return "event added: " + EventText(e, cal);
            });
        }

        static string EventText(EventRecord e, CalendarRecord cal)
        {
            string Time(long ms) => e.AllDay ? DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.ToString(DateFormat, CultureInfo.InvariantCulture)
                : DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            return $"{e.Id} \"{e.Title}\" {Time(e.Begin)} - {Time(e.AllDay ? e.End - 86400000 : e.End)}{(e.AllDay ? " all day" : "")} in {cal.Name}";
        }

        /// <summary>What the calendar app shows for a VIEW intent: the event content://com.android.calendar/events/ID.</summary>
        static string ViewEvent(Uri uri)
        {
            var store = LoadCalendar();
            return uri?.PathSegments is ["events", var id] && store.Events.FirstOrDefault(e => e.Id.ToString() == id) is { } e
                && store.Calendars.FirstOrDefault(c => c.Id == e.CalendarId) is { } cal ? "event " + EventText(e, cal) : uri + " (no such event)";
        }
    }
}
