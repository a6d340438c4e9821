using System.Globalization;
using Android.Content;

namespace MeltaRo;

/// <summary>
/// Typed values in the default SharedPreferences, cached once read. Booleans and strings are
/// stored as such (as the preference screens store them), a string array as a string set, and
/// every other value as an invariant string: numbers and enums by their number, dates round-trip.
/// </summary>
internal static class SettingsHelper
{
	static readonly Dictionary<string, object?> cache = new();

	static ISharedPreferences Preferences => Application.Context.GetSharedPreferences(Application.Context.PackageName + "_preferences", FileCreationMode.Private);

	public static bool HasSetting(string key) => Preferences.Contains(key);

	public static T GetSetting<T>(string key, T defaultValue = default!)
	{
		lock (cache)
		{
			if (cache.TryGetValue(key, out var cached) && cached is T t)
				return t;
			var value = Preferences.All.TryGetValue(key, out var stored) ? Convert<T>(stored) : defaultValue;
			cache[key] = value;
			return value;
		}
	}

	static T Convert<T>(object stored)
	{
		var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
		return (T)(stored switch
		{
			T t => t,
			ICollection<string> set => set.ToArray(),
			string s when type.IsEnum => Enum.Parse(type, s),
			string s when type == typeof(DateTime) => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
			string s when type == typeof(DateTimeOffset) => DateTimeOffset.Parse(s, CultureInfo.InvariantCulture),
			string s when type == typeof(TimeSpan) => TimeSpan.Parse(s, CultureInfo.InvariantCulture),
			_ => System.Convert.ChangeType(stored, type, CultureInfo.InvariantCulture),
		});
	}

	public static void SetSetting<T>(string key, T value)
	{
		var editor = Preferences.Edit();
		_ = value switch
		{
			null => editor.Remove(key),
			bool b => editor.PutBoolean(key, b),
			string s => editor.PutString(key, s),
			string[] a => editor.PutStringSet(key, a),
			DateTime d => editor.PutString(key, d.ToString("O")),
			DateTimeOffset d => editor.PutString(key, d.ToString("O")),
			Enum e => editor.PutString(key, e.ToString("D")),
			IFormattable f => editor.PutString(key, f.ToString(null, CultureInfo.InvariantCulture)),
			_ => editor.PutString(key, value.ToString()),
		};
		lock (cache)
			cache[key] = value;
		editor.Apply();
	}

	/// <summary>
	/// Forgets a value changed from outside, such as by a preference screen; null forgets all.
	/// </summary>
	public static void RemoveFromCache(string? key)
	{
		lock (cache)
		{
			if (key == null) cache.Clear();
			else cache.Remove(key);
		}
	}
}
