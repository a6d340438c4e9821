/*
 * Builds analytics events and posts them to Mixpanel's EU track endpoint. LogEvent runs the
 * optional OnBeforeSend hook, starts a new map with the project token, adds app, OS, time and
 * session data, copies the converted caller properties, then adds device, activity, install and
 * pro details and posts a one-item array. LogException first adds exception text and the current
 * stack to the caller's map. TextToDict, ListToDict and ProcessLine break long strings into maps
 * whose pieces each fit in 255 UTF-8 bytes.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Serialization;
using Android.OS;

namespace MeltaRo;

public static class Mixpanel
{
	/// <summary>
	/// The check is "&gt; 200" before the increment, so events numbered 1 through 201 are built in
	/// a process and later calls return at once.
	/// </summary>
	static int EventPerSessionCount;

	const int MaxBytesAndKeys = 255;

	public static Action<(string, Dictionary<string, object>)> OnBeforeSend { get; set; }

	public static string ProjectToken { get; set; } = "YOUR_MIXPANEL_PROJECT_TOKEN";

	static DateTimeOffset startupTime = DateTimeOffset.UtcNow;

	public static void LogException(Exception exception, bool handled, Dictionary<string, object> properties)
	{
		if (exception is null) return;

		try
		{
			properties["ex.message"] = exception.Message;
			properties["ex.tostring"] = exception.ToString();
			properties["env.stacktrace"] = Environment.StackTrace;
			// An unhandled exception is logged as "CRASH" and blocking, so the post gets up to two
			// seconds before the caller continues.
			LogEvent(handled ? "EXCEPTION" : "CRASH", properties, !handled);
		}
		catch { }
	}

	public static void LogEvent(string _event, Dictionary<string, object> properties, bool blocking = false)
	{
		if (EventPerSessionCount > 200) return;

		try
		{
			OnBeforeSend?.Invoke((_event, properties));
		}
		catch (Exception ex)
		{
			// A failing hook does not stop the event; its error text is sent as a property
			// instead.
			properties["OnBeforeSend"] = ex.ToString();
		}

		var item = new MixpanelItem
		{
			_event = _event,
			properties = new Dictionary<string, object>
			{
				["token"] = ProjectToken,
			}
		};

		try
		{
			try
			{
				item.properties["$app_version_string"] = Tools.TrimEnd(AppInfo.VersionString, ".0");
				if (ProjectToken == "YOUR_MIXPANEL_PROJECT_TOKEN")
				{
					item.properties["app_name"] = AppDomain.CurrentDomain.FriendlyName;
				}
			}
			catch (InvalidOperationException)
			{
				item.properties["$app_version_string"] = "?";
			}

			item.properties["$os"] = "Android";
			item.properties["$os_version"] = Tools.TrimEnd(Environment.OSVersion.Version.ToString(), ".0");
			item.properties["net_version"] = Environment.Version.ToString();
			item.properties["time_startup"] = startupTime.ToString("s");
			item.properties["time_device"] = DateTimeOffset.UtcNow.ToString("s");
			item.properties["time_device_millis"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			item.properties["main_thread"] = MainThread.IsMainThread;
			item.properties["event_in_session"] = ++EventPerSessionCount;

			// Caller keys are written after the version, OS, time and session keys, so they
			// replace those, while the Android, activity, install and pro keys added below replace
			// the caller's.
			foreach (var (k, v) in properties)
			{
				switch (v)
				{
					case bool or int or double or float or long or null:
						item.properties[k] = v;
						continue;
					case DateTime dt:
						item.properties[k] = dt.ToUniversalTime().ToString("s");
						continue;
					case DateTimeOffset dt:
						item.properties[k] = dt.ToUniversalTime().ToString("s");
						continue;
				}

				if (v is IList<string> lst)
				{
					item.properties[k] = ListToDict(lst);
					continue;
				}

				var str = v.ToString().Trim();

				var strbyteCount = Encoding.UTF8.GetByteCount(str);
				if (strbyteCount > 8000)
				{
					// Only the first 8000 bytes are kept; strbyteCount still holds the original
					// size, which exceeds 255, so such text always goes on to be split.
					str = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(str).Take(8000).ToArray());
				}

				if (strbyteCount <= MaxBytesAndKeys)
				{
					item.properties[k] = str;
					continue;
				}
				else
				{
					item.properties[k] = TextToDict(str);
				}
			}

			item.properties["$android_manufacturer"] = Build.Manufacturer;
			item.properties["$android_brand"] = Build.Brand;
			item.properties["$android_model"] = Build.Model;
			item.properties["activity"] = Platform.CurrentActivity?.GetType().ToString();
			item.properties["foreground"] = Tools.IsAppOpen;

			if (SettingsHelper.HasSetting("installationDate"))
			{
				item.properties["time_install"] = InstallationDateHelper.GetInstallDate().ToUniversalTime().ToString("s");
			}

			if (!string.IsNullOrEmpty(Tools.ProVersionSettingsKey) && SettingsHelper.HasSetting(Tools.ProVersionSettingsKey))
			{
				item.properties["is_pro"] = SettingsHelper.GetSetting<bool>(Tools.ProVersionSettingsKey);
			}
		}
		catch (Exception ex)
		{
			item.properties["error_while_adding_info"] = Tools.EnsureMaxLength(ex.ToString(), 250);
		}

		// The post is not awaited; Wait(2000) only bounds how long a blocking call waits and does
		// not cancel the request.
		var task = Tools.HttpClient.PostAsJsonAsync("https://api-eu.mixpanel.com/track?ip=1", new[] { item }, TelemetryJsonContext.Default.MixpanelItemArray);
		if (blocking)
		{
			task.Wait(2000);
		}
	}

	static object TextToDict(string text)
	{
		var lines = text.Split("\n", StringSplitOptions.RemoveEmptyEntries);

		if (lines.Length == 1)
		{
			return ProcessLine(lines[0]);
		}
		else
		{
			return ListToDict(lines);
		}
	}


	/// <summary>
	/// Keeps at most the first 255 entries, keyed "0", "1" and so on, each passed through
	/// ProcessLine so a long line becomes a nested map.
	/// </summary>
	static Dictionary<string, object> ListToDict(IList<string> list)
	{
		return list.Take(MaxBytesAndKeys).Select((line, idx) => new KeyValuePair<string, object>(idx.ToString(), ProcessLine(line))).ToDictionary(p => p.Key, p => p.Value);
	}

	/// <summary>
	/// Short lines return unchanged; a line over 255 bytes becomes chunks cut between runes, so no
	/// code point is split: 600 ASCII bytes give "0", "1" and "2" of 255, 255 and 90 bytes.
	/// </summary>
	static object ProcessLine(string line)
	{
		if (string.IsNullOrEmpty(line)) return line ?? "";

		var byteCount = Encoding.UTF8.GetByteCount(line);

		if (byteCount <= MaxBytesAndKeys) return line;

		List<string> splitText = [];

		StringBuilder interm = new();

		var currentByteCount = 0;

		// Four bytes hold the longest UTF-8 encoding of one rune.
		Span<byte> buffer = stackalloc byte[4];

		foreach (var c in line.EnumerateRunes())
		{
			var charBytesCount = c.EncodeToUtf8(buffer);

			if (currentByteCount + charBytesCount > MaxBytesAndKeys)
			{
				splitText.Add(interm.ToString());
				interm.Clear();
				currentByteCount = default;
			}

			interm.Append(c.ToString());
			currentByteCount += charBytesCount;
		}

		if (interm.Length > 0) splitText.Add(interm.ToString());

		return splitText.Take(MaxBytesAndKeys).Select((chunk, j) => new KeyValuePair<string, string>(j.ToString(), chunk)).ToDictionary(p => p.Key, p => p.Value);
	}
}
