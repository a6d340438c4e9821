namespace MeltaRo.Extensions;

internal static class DateTimeExtensions
{
	/// <summary>
	/// The time of day is dropped, and the result's Kind is Unspecified.
	/// </summary>
	public static DateTime StartOfMonth(this DateTime date) => new(date.Year, date.Month, 1);
	/// <summary>
	/// For August: (8 - 1) / 3 * 3 + 1 = 7, so July 1. January to March give January 1.
	/// </summary>
	public static DateTime StartOfQuarter(this DateTime date) => new(date.Year, (date.Month - 1) / 3 * 3 + 1, 1);
	public static DateTime StartOfYear(this DateTime date) => new(date.Year, 1, 1);

	public static string ToShortDateStringFixed(this DateTime date) => date.ToString("d", Tools.CurrentCulture);
	public static string ToMonthYearStringFixed(this DateTime date) => date.ToString("Y", Tools.CurrentCulture);

	/// <summary>
	/// A local time in Unix milliseconds.
	/// </summary>
	public static long ToUnixTimeMilliseconds(this DateTime date) => new DateTimeOffset(date).ToUnixTimeMilliseconds();

	/// <summary>
	/// Unix milliseconds as a UTC time.
	/// </summary>
	public static DateTime FromAndroidMillis(this long millis) => DateTimeOffset.FromUnixTimeMilliseconds(millis).UtcDateTime;
}
